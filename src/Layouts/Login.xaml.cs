/*
 * A login page that checks both fields are filled, then, behind a loading indicator, checks for
 * internet access and passes the bound username and password to the token service's Login. On
 * success it opens the SelectLoad page and shows a toast; on failure it shows an alert. The page
 * is its own binding context, so the entries write to Username and Password. A label names the
 * working URL, and a tap lets the user switch it between Live and Staging in settings.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Haulier.Services.Interface;
using Syncfusion.Maui.Toolkit.TextInputLayout;

namespace Haulier.Layouts;

public partial class Login : ContentPage
{
    private readonly ISettingsService _settings = App.GetService<ISettingsService>();
    private readonly ILoadingService _loading = App.GetService<ILoadingService>();
    private readonly IRefreshTokenService _refreshToken = App.GetService<IRefreshTokenService>();

    private string _username = string.Empty;
    public string Username
    {
        get { return _username; }

        set
        {
            _username = value;

            OnPropertyChanged(nameof(Username));
        }
    }

    private string _password = string.Empty;
    public string Password
    {
        get { return _password; }

        set
        {
            _password = value;

            OnPropertyChanged(nameof(Password));
        }
    }

    public Login()
    {
        InitializeComponent();

        NavigationPage.SetHasNavigationBar(this, false);

        lVersion.Text = _settings.VersionNumber;
        // A working URL that matches neither known address leaves the label empty.
        lUrl.Text = _settings.WorkingURL switch
        {
            "https://scms.example/" => "Live",
            "https://scms-staging.example/" => "Staging",
            _ => "",
        };

        BindingContext = this;
    }

    /// <summary>
    /// ToList makes both validators run, so both fields get their error state even when the first
    /// one fails; the result is true only when neither field is empty.
    /// </summary>
    private bool ValidateForm()
        => new List<Func<bool>>
        {
            () => ((SfTextInputLayout)eUsername.Parent).HasError = string.IsNullOrEmpty(Username),
            () => ((SfTextInputLayout)ePassword.Parent).HasError = string.IsNullOrEmpty(Password)
        }
       .Select(validate => validate()).ToList()
       .All(hasError => !hasError);

    private async void LoginClicked(object sender, EventArgs args)
    {
        if (!ValidateForm())
            return;

        var result = false;

        using (await _loading.Show("Logging in"))
        {
            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("Connection Error", "Failed to connect to the internet, please check your connection settings and try again", "OK");
                // Returning inside the using block still disposes the loading indicator and skips
                // the credentials alert.
                return;
            }

            result = await _refreshToken.Login(Username, Password);
        }

        if (result)
        {
            await Navigation.PushAsync(new SelectLoad());
            await Toast.Make("Connected as user: " + Username, ToastDuration.Short, 14).Show();
        }
        else
        {
            await DisplayAlert("Alert", "Incorrect Username or Password, please try again", "OK");
        }
    }

    private async void ChangeURL_Tapped(object sender, TappedEventArgs e)
    {
        var answer = await DisplayActionSheet("Change Working URL?",
            "Cancel", null, "Live", "Staging");

        // Cancel or dismissing the sheet gives an answer other than the two options, which leaves
        // the setting unchanged.
        if (answer != "Live" && answer != "Staging")
            return;

        _settings.WorkingURL = answer == "Staging" ? "https://scms-staging.example/" : "https://scms.example/";

        lUrl.Text = _settings.WorkingURL == "https://scms-staging.example/" ? "Staging" : "Live";
    }
}
