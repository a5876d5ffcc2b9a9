/*
 * Pushes an animated loading popup and returns a handle whose disposal pops the top popup, so
 * callers can wrap their work in a using block.
 */
using Haulier.Layouts;
using Mopups.Interfaces;
using Mopups.Services;

namespace Haulier.Services;

public class LoadingService : Interface.ILoadingService
{
    private readonly IPopupNavigation _navigation = MopupService.Instance;

    public async Task<IDisposable> Show(string status = "")
    {
        await _navigation.PushAsync(new LoadingPopup(status), true);
        return new Closer(_navigation);
    }

    private sealed class Closer(IPopupNavigation navigation) : IDisposable
    {
        public async void Dispose() => await navigation.PopAsync(true);
    }
}
