/*
 * Records a missed delivery: the page shows one delivery, and on save marks it and its related
 * deliveries as missed with the driver's note. Each is saved locally and then pushed to the API.
 * The current GPS position is then appended to the delivery's load and the page closes. The
 * constructor builds the title, and OnAppearing reloads the delivery from the database and binds
 * it.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Alerts;
using Haulier.Database.Models;
using Haulier.Services.Interface;
using Microsoft.Maui.Graphics;

namespace Haulier.Layouts
{
    public partial class DeliveryMissed : ContentPage
    {
        /// <summary>
        /// The getter is private. The constructor sets it, and OnAppearing replaces it with a fresh
        /// copy read from the database.
        /// </summary>
        public required Delivery Delivery { private get; set; }
        readonly IAPIService _api = App.GetService<IAPIService>();
        readonly IDatabaseService _database = App.GetService<IDatabaseService>();
        readonly ILoadingService _loading = App.GetService<ILoadingService>();
        readonly ILocationService _location = App.GetService<ILocationService>();
        readonly IFunctionsService _function = App.GetService<IFunctionsService>();
        [SetsRequiredMembers]
        public DeliveryMissed(Delivery delivery)
        {
            InitializeComponent();
            Delivery = delivery;
            // Counts distinct SiteNid values, so deliveries sharing a site count as one drop; five
            // stored deliveries across three sites give "Drop x of 3".
            int n = _database.Get<Delivery>().GroupBy(dr => dr.SiteNid).Count();
            Title = $"Drop {delivery.SortedIndex} of {n} : {delivery.SiteAddress}";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The same object becomes both the binding context and Delivery, so the click handler
            // reads the note as it is on the bound instance.
            BindingContext = Delivery = _database.Get<Delivery>(Delivery.ID);
            if (string.IsNullOrEmpty(Delivery.NoteMadeByDriver))
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
        }


        async void MissedButtonClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Delivery.NoteMadeByDriver))
            {
                await DisplayAlert("Error", "Please enter a note before saving", "OK");
                return;
            }
            else
            {
                using (await _loading.Show("Saving delivery"))
                {
                    // Every delivery returned here gets the same missed status and the note from
                    // this page's delivery.
                    List<Delivery> deliveries = _function.GetDeliveries(Delivery);
                    foreach (Delivery delivery in deliveries)
                    {
                        delivery.DeliveryStatus = DeliveryStatusOptions.DeliveryMissed;
                        delivery.NoteMadeByDriver = Delivery.NoteMadeByDriver;
                        // Marking unsynced and saving locally happen before the API call, so the
                        // missed status persists even when the put fails.
                        delivery.Synced = false;
                        _database.Save(delivery);
                        if (await _api.PutDelivery(delivery, ["DeliveryStatus", "NoteMadeByDriver"]))
                        {
                            _ = await Toast.Make("Drop data synced", CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
                        }
                        else
                        {
                            _ = await Toast.Make("Failed to sync drop will try again later", CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
                        }
                        // The photo upload is not awaited and its result is discarded, so the page
                        // can close before it finishes.
                        _ = Task.Run(async () => { _ = await _api.PutDeliveryPhotos(delivery); });
                    }

                    (bool, GPSLocation?) currentLocation = await _location.GetCurrentLocation();
                    // A location is stored only when the flag is true and a location object came
                    // back.
                    if (currentLocation.Item1)
                    {
                        GPSLocation? location = currentLocation.Item2;
                        if (location != null)
                        {
                            Load? current = _database.Get<Load>(Delivery.LoadID);
                            current.Locations.Add(location);
                            _ = _database.Save(location);
                            _ = _database.Update(current);
                        }
                    }
                }

                // Reached only after every save; a missing note returns early and leaves the page
                // open.
                await Navigation.PopAsync();
            }
        }

    }
}
