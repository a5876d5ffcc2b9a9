/*
 * Confirms a load's driver and registration: the page binds its fields to the given Load, checks
 * that both are filled, saves the load locally, sends selected fields to the API, marks the checks
 * done only if that call succeeds, then closes the modal.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Haulier.Database.Converters;
using Haulier.Database.Models;
using Haulier.Services.Interface;
using Syncfusion.Maui.Toolkit.TextInputLayout;

namespace Haulier.Layouts;

public partial class CheckDriver : ContentPage
{
    private readonly IAPIService _api = App.GetService<IAPIService>();
    private readonly IDatabaseService _database = App.GetService<IDatabaseService>();
    private readonly ILoadingService _loading = App.GetService<ILoadingService>();
    private readonly ISettingsService _settings = App.GetService<ISettingsService>();

    public required Load Load { private get; init; }

    [SetsRequiredMembers]
    public CheckDriver(Load load)
    {
        InitializeComponent();
        Load = load;
    }

    private bool ValidateForm()
    {
        // Each check sets its field's error flag and returns it; ToList runs every check, so both
        // fields show errors at once.
        IEnumerable<bool> validators = new List<Func<bool>>
        {
            () => ((SfTextInputLayout)eDriver.Parent!).HasError = string.IsNullOrEmpty(Load.Driver),
            () => ((SfTextInputLayout)eRegistration.Parent!).HasError = string.IsNullOrEmpty(Load.Registration),
        }.Select(validate => validate()).ToList();
        return validators.All(hasError => hasError == false);
    }

    private async void ConfirmButton_Clicked(object sender, EventArgs e)
    {
        if (!ValidateForm()) return;

        await Task.Run(async () =>
        {
            // Saved as unsynced before the request, so the local copy exists even if the call
            // fails.
            Load.Synced = false;
            _database.Save(Load);
            Load.AppInformation = _settings.AppInformation;
            // The converter limits the request body to the five listed properties.
            if (await _api.Put(Load, new JsonSerializerOptions {
                    Converters = { new SelectivePropertyJConvert<Load>(new List<string> { nameof(Load.Driver), nameof(Load.Mobile), nameof(Load.Registration), nameof(Load.AppVersion), nameof(Load.AppInformation)}) }}))
            {
                Load.MelnoniaDetailsChecked = true;
                Load.DriverDetailsChecked = true;
                _database.Save(Load);
            }
        });
        // Closes the page whether or not the request succeeded.
        await Navigation.PopModalAsync();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        BindingContext = Load;
    }
}
