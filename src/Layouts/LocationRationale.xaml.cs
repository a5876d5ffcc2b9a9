/*
 * Modal page that explains location use. Agreeing asks for always-on location permission, stores
 * whether it was granted, then closes the modal.
 */
using Haulier.Services.Interface;

namespace Haulier.Layouts;

public partial class LocationRationale : ContentPage
{
    private readonly ISettingsService _settings = App.GetService<ISettingsService>();

    public LocationRationale()
    {
        InitializeComponent();
    }

    private async void Agree_Clicked(object sender, EventArgs e)
    {
        _settings.LocationAgreement = await Permissions.RequestAsync<Permissions.LocationAlways>() == PermissionStatus.Granted;
        await Navigation.PopModalAsync();
    }
}
