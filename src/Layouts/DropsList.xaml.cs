/*
 * Shows one load's deliveries and keeps the bound Load in step with the local database, reloading
 * it on each appearing and once a minute while the page is visible. Toolbar actions upload the
 * load's deliveries and photos; in the MelnoniaMode setting, a photo gallery modal is awaited
 * before the load's photos are sent. When every delivery is complete and delivered, the load's
 * records and files are deleted and the page pops itself. The scroll position is saved to
 * preferences on disappearing and restored on appearing, and the constructor clears it so a newly
 * opened page starts at the top.
 */
using Haulier.Database.Models;
using Haulier.Services.Interface;

namespace Haulier.Layouts
{
    public partial class DropsList : ContentPage
    {
        private readonly BindableProperty LoadProperty = BindableProperty.Create(nameof(Load), typeof(Load), typeof(DropsList));
        readonly IAPIService _api = App.GetService<IAPIService>();
        readonly IDatabaseService _database = App.GetService<IDatabaseService>();
        readonly ISettingsService _settings = App.GetService<ISettingsService>();
        readonly IFileService _file = App.GetService<IFileService>();
        readonly IDispatcherTimer timer;
        private Load Load
        {
            get => (Load)GetValue(LoadProperty);
            set => SetValue(LoadProperty, value);
        }
        public DropsList(Load load)
        {
            InitializeComponent();
            // Load and BindingContext hold the same object, so XAML bindings read the current
            // load.
            BindingContext = Load = load;
            Title = $"Load: {load.Title}";

            if(_settings.MelnoniaMode)
            {
                ToolbarItems.Add(new ToolbarItem("PHOTO", "camera.png", async () =>
                {
                    //Take Photos

                    var gallery = new PhotoGallery(load);
                    // The upload waits on this task, which completes only when the gallery modal
                    // disappears; TrySetResult ignores repeat Disappearing events.
                    var closed = new TaskCompletionSource();
                    gallery.Disappearing += (s, e) => closed.TrySetResult();
                    await Navigation.PushModalAsync(gallery);
                    await closed.Task;

                    await _api.PutLoadPhotos(load);
                }));
            }

            ToolbarItems.Add(new ToolbarItem("Refresh", "refresh.png", async () =>
            {
                // Sends deliveries one at a time, each delivery's data before its photos.
                foreach (var delivery in _database.Get<Delivery>(d => d.LoadID == Load.ID))
                {
                    await _api.PutDelivery(delivery);
                    await _api.PutDeliveryPhotos(delivery);
                }
            }));

            // Create a Timer
            timer = Dispatcher.CreateTimer();

            // Set the timer interval
            timer.Interval = TimeSpan.FromMinutes(1);

            // Basic timer setup
            timer.Tick += (s, e) =>
            {
                // Replaces the load with a fresh database copy so changes saved elsewhere reach
                // the bindings.
                BindingContext = Load = _database.Get<Load>(Load.ID);
            };

            // Start the timer
            timer.Start();

            //Reset Scroll
            Preferences.Default.Remove("scroll");
        }
        protected override async void OnAppearing()
        {
            BindingContext = Load = _database.Get<Load>(Load.ID);
            // Restarted here because OnDisappearing stops it.
            timer.Start();

            //If all deliveries are complete - clear down Load
            if (Load.Deliveries.Where(d => d.Complete && d.DeliveryStatus == DeliveryStatusOptions.Delivered).ToList().Count == Load.Deliveries.Count)
            {
                // Reached when the count of Complete and Delivered deliveries equals the total; an
                // empty delivery list gives 0 == 0 and also lands here.
                await DisplayAlert("Load Complete", "Thank you for using the Melnonia Haulier App", "Ok");
                //Delete From Database
                _database.DeleteLoadFromDatabase(Load);

                //Delete Files & Directories
                _file.DeleteLoadFiles(Load);

                //Navigate Back to Loads List
                await Navigation.PopAsync();
                // Skips the driver check and scroll restore for a page that is being popped.
                return;
            }

            // Shown on each appearing until the load's driver details are marked checked.
            if (!Load.DriverDetailsChecked && !_settings.MelnoniaMode)
            {
                await Navigation.PushModalAsync(new CheckDriver(Load));
            }

            // The key exists only after this page has disappeared once, since the constructor
            // removed it.
            if (Preferences.Default.ContainsKey("scroll"))
            {
                double scrollY = Preferences.Default.Get("scroll", 0d);
                await sv.ScrollToAsync(0, scrollY, true);
            }
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            // Saved so that returning from a delivery detail page restores the list position.
            Preferences.Default.Set("scroll", sv.ScrollY);
            timer.Stop();
            base.OnDisappearing();
        }
        private async void LvDrops_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only Delivery items open a detail page; other tapped items are ignored.
            if (e.Item is Delivery delivery)
                await Navigation.PushAsync(new DeliveryDetail(delivery));
        }
    }
}
