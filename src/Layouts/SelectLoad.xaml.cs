/*
 * Drives the start screen where a driver enters a load ID and either downloads that load or
 * resumes the latest stored one. When the page appears, it fills its labels from the settings
 * service and looks up the latest load, enabling the resume button only when one exists. Starting
 * checks the ID field and asks for confirmation when the ID matches the latest load's title. It
 * then keeps a download popup open while the API service fetches the load, and routes to a
 * transfer page or the delivery list. Tapping header labels handles logout, mode switching and
 * choosing between two working addresses.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core.Extensions;
using Haulier.Database.Models;
using ProcessType = Haulier.Services.ProcessType;
using Haulier.Services.Interface;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Mopups.Interfaces;
using Mopups.Services;
using Mopups.Pages;

namespace Haulier.Layouts;

public partial class SelectLoad : ContentPage
{
    /// <summary>
    /// Services are resolved from the app's container while the page is being constructed, so they
    /// must be registered before the page is created.
    /// </summary>
    private readonly ISettingsService _settings = App.GetService<ISettingsService>();
    private readonly IAPIService _api = App.GetService<IAPIService>();
    private readonly IDownloadStatusService _downloadStatus = App.GetService<IDownloadStatusService>();
    private readonly IDatabaseService _database = App.GetService<IDatabaseService>();
    private readonly ILocationService _location = App.GetService<ILocationService>();
    private readonly IFunctionsService _functions = App.GetService<IFunctionsService>();
    /// <summary>
    /// Set each time the page appears; both Resume and the re-download warning read it.
    /// </summary>
    private Load? _latestLoad;
    private readonly LoadLoading _loadLoading;
    private string _loadID = string.Empty;
    public string LoadID
    {
        get => _loadID;
        set
        {
            _loadID = value;
            OnPropertyChanged();
        }
    }


    public SelectLoad()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);

        _loadLoading = new LoadLoading();

        // The page binds to itself, which is how the load ID entry reaches LoadID.
        BindingContext = this;
    }

    async void HaulageCompany_Tapped(object sender, EventArgs e)
    {
        string action = await DisplayActionSheet("Are you sure you want to log out?", "Cancel", "Yes");

        if (action == "Yes")
        {
            SecureStorage.Remove("username");
            SecureStorage.Remove("password");

            await Navigation.PushAsync(new Login());
        }
    }

    async void SwapMode_Tapped(object sender, EventArgs e)
    {
        bool answer = await DisplayAlert("Change Mode", "Do you want to change mode?", "Yes", "No");

        if (answer)
        {
            _settings.MelnoniaMode = !_settings.MelnoniaMode;
            lMode.Text = _settings.MelnoniaMode ? "Melnonia Mode" : "Driver Mode";
        }
    }

    async void ChangeURL_Tapped(object sender, EventArgs e)
    {
        var response = await DisplayActionSheet("Change Working URL?", "Cancel", null, "Live", "Staging");

        // Cancel or dismissing the sheet yields some other value, which leaves the setting
        // untouched.
        if (response != "Live" && response != "Staging")
            return;

        _settings.WorkingURL = response == "Staging" ? "https://staging.portal.example/" : "https://portal.example/";
        lWorkingURL.Text = _settings.WorkingURL;
    }

    async void ResumeButton_Clicked(object sender, EventArgs e)
    {
        if (_latestLoad != null)
        {
            await Navigation.PushAsync(new DeliveryList(_latestLoad));
        }
        else
        {
            await DisplayAlert("Error", "Invalid Load, please Start New Delivery", "OK");
        }
    }

    bool ValidateForm()
    {
        IEnumerable<bool> validations = new List<Func<bool>>
        {
            ValidateLoadID
        }.Select(validate => validate());

        // Each validator returns true when it found an error, so the form is valid only when none
        // did.
        return validations.All(hasError => !hasError);
    }

    /// <summary>
    /// The assignment sets HasError and also yields it, so true means an error; if the entry's
    /// parent is not that layout, no error is reported and validation passes.
    /// </summary>
    bool ValidateLoadID() => eLoadID.Parent is Syncfusion.Maui.Toolkit.TextInputLayout.SfTextInputLayout view && (view.HasError = string.IsNullOrEmpty(LoadID));

    async void StartClicked(object sender, EventArgs e)
    {

        if (!ValidateForm())
        {
            return;
        }

        //checks if the loaded load has already been downloaded or not.
        if (_latestLoad != null && _latestLoad.Title.Equals(LoadID.Trim()))
        {
            var answer = await DisplayAlert("Warning", "This load has already been downloaded to this phone, tap Continue to re-download", "Continue", "Cancel");

            if (!answer)
                return;

        }


        Load load;

        //downloads load
        using (await _loadLoading.Show())
        {

            // The popup stays up for this whole block, and every return inside it leaves the using
            // statement and so pops the popup.
            if (!int.TryParse(LoadID, out var id))
            {
                await DisplayAlert("Error", "Invalid Load ID", "OK");
                return;
            }

            // Status is reset before downloading so that, when the load comes back null, the error
            // message shown belongs to this attempt.
            _downloadStatus.Reset(0, 0, 0, "", "", ProcessType.Download);
            load = await _api.DownloadLoad(id);

            if (load is null)
            {
                await DisplayAlert("Error", _downloadStatus.ErrorMessage, "OK");
                return;
            }

            //updates any deliveries in progress
            if (!_settings.MelnoniaMode)
            {
                await _api.SetDeliveriesInProgress(load);
            }
        }


        // Transfer loads go to their own page instead of the delivery list.
        if (load.Transfer)
        {
            await Navigation.PushAsync(new TransferLoad(load));
            return;
        }

        //loads up DeliveryList page.
        await Navigation.PushAsync(new DeliveryList(load));
    }

    /// <summary>
    /// Pushes a popup and returns itself as the disposable, so disposing closes it; each Show call
    /// should be matched by exactly one dispose.
    /// </summary>
    class LoadLoading : IDisposable
    {
        readonly IPopupNavigation _navigation = MopupService.Instance;

        public async Task<IDisposable> Show()
        {
            await _navigation.PushAsync(new DownloadStatusPopup(), true);
            return this;
        }

        public async void Dispose()
        {
            await _navigation.PopAsync(true);
        }
    }


    protected override async void OnAppearing()
    {
        base.OnAppearing();

        //version number
        lVersion.Text = _settings.VersionNumber;

        //weird url bug fix
        lWorkingURL.Text = _settings.WorkingURL;

        lHaulageCompany.Text = _settings.HaulageCompany;

        lMode.Text = _settings.MelnoniaMode ? "Melnonia mode" : "Driver Mode";
        


        //gets latest downloaded load
        _latestLoad = _functions.GetLatestLoad();

        //makes it so you can only click if you have a previous load
        if (_latestLoad != null)
        {
            bResume.IsEnabled = true;
            bResume.Text = "Resume Load";
            lResume.Text = _latestLoad.Title;
        }

        // Runs after the labels and resume state are set, so the page is already filled before any
        // permission prompt appears.
        await _location.CheckAndRequestLocationPermission(Navigation); //checks for permissions before going to the next page.
    }
}
