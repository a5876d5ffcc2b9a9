// Stand-in for MAUI's pages, Application, navigation stacks and alerts, and the Mopups popup service with its registration.
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Controls
{
    public class Page : VisualElement
    {
        public string? Title { get => Get<string?>(); set => Set(value); }
        public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();
        /// <summary>
        /// In this stub every page returns the same shared navigator, whereas in MAUI each page has
        /// its own navigation object.
        /// </summary>
        public INavigation Navigation => StandIn.Device.Nav;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        internal void SendAppearing() => OnAppearing();
        public event EventHandler? Disappearing;
        internal void SendDisappearing() { OnDisappearing(); Disappearing?.Invoke(this, EventArgs.Empty); }
        internal bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>
        /// Here the alert is only recorded on the shared navigator. Its task completes when a test
        /// answers it or presses back, not when a shown dialog is tapped.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel) => StandIn.Device.Nav.Ask(title, message, cancel);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => await StandIn.Device.Nav.Ask(title, message, cancel, accept) == accept;

        public Task<string> DisplayActionSheet(string title, string cancel, string? destruction, params string[] buttons)
            => StandIn.Device.Nav.Ask(title, null, new string?[] { cancel, destruction }.Where(b => b != null).Concat(buttons).ToArray());
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public View? Content { get => Get<View?>(); set { Release(Content); Set(value); Adopt(value); } }
    }

    public class NavigationPage : Page
    {
        public NavigationPage(Page root) => RootPage = root;
        public Page RootPage { get; }
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.Values["HasNavigationBar"] = value;
    }

    public class Application : Element
    {
        public Application() => Current = this;
        public static Application? Current { get; set; }
        public Page? MainPage { get; set; }
        public ResourceDictionary Resources { get; set; } = new();
    }

    public interface INavigation
    {
        Task PushAsync(Page page);
        Task PushModalAsync(Page page);
        Task<Page?> PopAsync();
        Task<Page?> PopModalAsync();
    }
}

namespace StandIn
{
    /// <summary>The navigation and modal stacks, the popups over them and the open alert or action sheet.</summary>
    public class Navigator : INavigation
    {
        public readonly List<Page> Stack = new(), Modals = new(), Popups = new();
        public (string Title, string? Message, string?[] Buttons, TaskCompletionSource<string> Answer)? Alert;

        public Page? Top => Modals.Count > 0 ? Modals[^1] : Stack.Count > 0 ? Stack[^1] : null;

        void Change(Action change)
        {
            var before = Top;
            change();
            if (before == Top) return;
            before?.SendDisappearing();
            Top?.SendAppearing();
        }

        public Task PushAsync(Page page) { Change(() => Stack.Add(page)); return Task.CompletedTask; }
        public Task PushModalAsync(Page page) { Change(() => Modals.Add(page)); return Task.CompletedTask; }

        public Task<Page?> PopAsync() => Pop(Stack, 1);
        public Task<Page?> PopModalAsync() => Pop(Modals, 0);

        Task<Page?> Pop(List<Page> pages, int keep)
        {
            if (pages.Count <= keep) return Task.FromResult<Page?>(null);
            var page = pages[^1];
            Change(() => pages.RemoveAt(pages.Count - 1));
            return Task.FromResult<Page?>(page);
        }

        public Task<string> Ask(string title, string? message, params string?[] buttons)
        {
            var answer = new TaskCompletionSource<string>();
            Alert = (title, message, buttons, answer);
            return answer.Task;
        }

        public void Answer(string button)
        {
            var alert = Alert ?? throw new InvalidOperationException("no alert is open");
            if (!alert.Buttons.Contains(button)) throw new InvalidOperationException($"the alert has no button '{button}'");
            Alert = null;
            alert.Answer.SetResult(button);
        }

        /// <summary>The phone's back button.</summary>
        public void Back()
        {
            if (Alert is { } alert) { Answer(alert.Buttons[0]!); return; }
            if (Popups.Count > 0 || Top is not { } top || top.SendBackButtonPressed()) return;
            if (Modals.Count > 0) PopModalAsync(); else PopAsync();
        }
    }
}

namespace Mopups.Pages
{
    public class PopupPage : ContentPage { }
}

namespace Mopups.Interfaces
{
    public interface IPopupNavigation
    {
        Task PushAsync(Mopups.Pages.PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Mopups.Services
{
    public static class MopupService
    {
        public static Mopups.Interfaces.IPopupNavigation Instance { get; } = new Popups();

        sealed class Popups : Mopups.Interfaces.IPopupNavigation
        {
            public Task PushAsync(Mopups.Pages.PopupPage page, bool animate = true) { StandIn.Device.Nav.Popups.Add(page); return Task.CompletedTask; }

            public Task PopAsync(bool animate = true)
            {
                var popups = StandIn.Device.Nav.Popups;
                if (popups.Count > 0) popups.RemoveAt(popups.Count - 1);
                return Task.CompletedTask;
            }
        }
    }
}

namespace Mopups.Hosting
{
    public static class PopupHosting
    {
        /// <summary>On a phone, registers the popup handlers; here the popups need none.</summary>
        public static Microsoft.Maui.Hosting.MauiAppBuilder ConfigureMopups(this Microsoft.Maui.Hosting.MauiAppBuilder builder) => builder;
    }
}
