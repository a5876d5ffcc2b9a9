/*
 * A page that lists the deliveries of one load and keeps it in sync with the local database. The
 * load is reloaded from the database on every appearance and, while the page is visible, every 15
 * seconds by a timer. A toolbar action sends each delivery and its photos to the API. On
 * appearing, a finished load is deleted outside Melnonia mode, and a load whose details are
 * unchecked is sent to a check step, which differs between the two modes.
 */
using Haulier.Converter;
using Haulier.Database.Converters;
using Haulier.Database.Models;
using Haulier.Services.Interface;
using System.Text.Json;

namespace Haulier.Layouts;

public partial class DeliveryList : ContentPage
{
    /// <summary>
    /// The load is held in a bindable property and also set as the BindingContext.
    /// </summary>
    private readonly BindableProperty LoadProperty = BindableProperty.Create(nameof(Load), typeof(Load), typeof(DeliveryList));
    private Load Load
    {
        get => (Load)GetValue(LoadProperty);
        set => SetValue(LoadProperty, value);
    }

    /// <summary>
    /// Started in OnAppearing and stopped in OnDisappearing, so the page is only reloaded while it
    /// is visible.
    /// </summary>
    private readonly IDispatcherTimer _timer;
    private readonly IAPIService _api = App.GetService<IAPIService>();
    private readonly IDatabaseService _database = App.GetService<IDatabaseService>();
    private readonly ISettingsService _settings = App.GetService<ISettingsService>();
    private readonly IFileService _file = App.GetService<IFileService>();
    private readonly ILoadingService _loading = App.GetService<ILoadingService>();

    public DeliveryList(Load load)
    {
        InitializeComponent();

        BindingContext = Load = load;

        Title = "Load: " + load.Title;

        if (_settings.MelnoniaMode)
        {
            ToolbarItems.Add(new ToolbarItem("PHOTO", "camera.png", async () =>
            {
                await Navigation.PushModalAsync(new PhotoGallery(load));
            }));
        }

        // Sends data only: each delivery of this load and its photos go to the API under a loading
        // indicator. The load is then re-read from the local database, not fetched from the
        // server.
        ToolbarItems.Add(new ToolbarItem("Refresh", "refresh.png", async () =>
        {
            using (await _loading.Show("Sending data"))
            {
                foreach (var delivery in _database.Get<Delivery>(d => d.LoadID == Load.ID))
                {
                    await _api.PutDelivery(delivery);
                    await _api.PutDeliveryPhotos(delivery);
                }
            }

            BindingContext = Load = _database.Get<Load>(Load.ID);
        }));

        _timer = Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromSeconds(15);
        _timer.Tick += (s, e) => BindingContext = Load = _database.Get<Load>(Load.ID);

        Preferences.Default.Remove("scroll");

    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        _timer.Start();

        // Re-reads the load so that changes saved on detail pages show up when returning here.
        BindingContext = Load = _database.Get<Load>(Load.ID);

        // if all deliveries are complete & MelnoniaMode is off, close the load
        if (Load.Deliveries.Where(d => d.Complete).ToList().Count == Load.Deliveries.Count && !_settings.MelnoniaMode)
        {
            // An empty delivery list also passes the check above (0 equals 0), so such a load is
            // deleted as well. The database record and files are removed before the page is
            // popped.
            await DisplayAlert("Load Complete", "Thank you for using the Melnonia Haulier App", "Ok");
            _database.DeleteLoadFromDatabase(Load);
            _file.DeleteLoadFiles(Load);

            await Navigation.PopAsync();
            return;
        }

        // if load details are not checked and its not melnonia
        if (!Load.DriverDetailsChecked && !_settings.MelnoniaMode)
        {
            // The check page receives this load instance, and the flag is re-read on the next
            // appearance.
            await Navigation.PushModalAsync(new CheckDriver(Load));
        }
        // if load details are not checked and it is melnonia
        else if (!Load.MelnoniaDetailsChecked && _settings.MelnoniaMode)
        {
            Load.AppInformation = _settings.AppInformation;

            // Only AppInformation is serialized, through the selective converter. The flag is set
            // and saved only when Put returns true, so a failed send is tried again on the next
            // appearance.
            if (await _api.Put(Load, new JsonSerializerOptions()
            {
                Converters =
                {
                    new SelectivePropertyJConvert<Load>(new List<string>
                    {
                        nameof(Load.AppInformation)
                    })
                }
            }))
            {
                Load.MelnoniaDetailsChecked = true;
                _database.Save(Load);
            }
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _timer.Stop();
    }


    private async void LvDrops_ItemTapped(object sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
    {
        // Items that are not Delivery instances are ignored.
        if (e.DataItem is Delivery delivery)
            await Navigation.PushAsync(new DeliveryDetail(delivery));
    }

    private async void ViewLogs_Tapped(object sender, TappedEventArgs e)
    {
        string action = await DisplayActionSheet("Logs", "Cancel", "Close", "View Logs", "Send Logs");

        switch(action)
        {
            case "View Logs":
                await Navigation.PushAsync(new LogView());
                break;
            case "Send Logs":

                var logFilePath = App.GetService<ILoggerService>().GetLogFilePath();

                // Without a log file path, no email is sent.
                if (logFilePath == null)
                    return;

                // The subject uses the title of the latest load from the functions service, which
                // may not be this page's load.
                await App.GetService<IEmailService>().SendEmail("Log for $" + App.GetService<IFunctionsService>().GetLatestLoad().Title, "", new string[] { "logs@haulage.example" }, new string[] { logFilePath });

                break;
            case "Email Load":
                var result = await App.GetService<IEmailService>().EmailLoad(Load.ID);

                await DisplayAlert("Email", result.Item2, "OK");

                break;
        }
    }
}
