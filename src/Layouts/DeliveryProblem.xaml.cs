/*
 * A MAUI page for recording a delivery that arrived with a problem: it collects a drawn signature,
 * a recipient name, at least three photos and a driver note. Every delivery the functions service
 * groups with the current one receives the same changes. Photos added or removed here go to each
 * of those deliveries and the local database, while the page's own collection lists only the first
 * delivery's copies. Saving stores each delivery, writes the shared signature, pushes it to the
 * API, starts photo uploads in the background and adds a GPS fix to the load.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Views;
using CommunityToolkit.Maui.Views;
using Haulier.Database.Models;
using Haulier.Services.Interface;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Alerts;
using Image = Microsoft.Maui.Controls.Image;

namespace Haulier.Layouts;

public partial class DeliveryProblem : ContentPage
{
    public required Delivery Delivery { private get; set; }
    public ObservableCollection<Photo> Photos
    {
        get => _photos;
        set
        {
            _photos = value;
            OnPropertyChanged();
        }
    }
    private ObservableCollection<Photo> _photos = new ObservableCollection<Photo>();

    private readonly IAPIService _api = App.GetService<IAPIService>();
    private readonly IDatabaseService _database = App.GetService<IDatabaseService>();
    private readonly ILoadingService _loading = App.GetService<ILoadingService>();
    private readonly IFileService _file = App.GetService<IFileService>();
    private readonly ILocationService _location = App.GetService<ILocationService>();
    private readonly IFunctionsService _function = App.GetService<IFunctionsService>();

    [SetsRequiredMembers]
    public DeliveryProblem(Delivery delivery)
    {
        InitializeComponent();
        Delivery = delivery;

        // Copies the delivery's existing photos into a fresh collection that the photo grid binds
        // to.
        Photos = delivery.Photos.Count > 0 ? new ObservableCollection<Photo>(delivery.Photos) : new ObservableCollection<Photo>();
        cvPhotos.BindingContext = this;
        
        // Counts distinct SiteNid values among all stored deliveries, so several drops at one site
        // count once; for example, five deliveries across three sites give "Drop n of 3".
        var total = _database.Get<Delivery>().GroupBy(dr => dr.SiteNid).Count();
        Title = $"Drop {delivery.SortedIndex} of {total} : {delivery.Load.Title}";
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Takes 80% of the smaller screen side in device-independent units; for example, 1080x2400
        // pixels at density 3 gives min(360, 800) * 0.8 = 288.
        var size = (int)Math.Round(Math.Min(DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density, DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density) * 0.8);
        dvSignature.WidthRequest = dvSignature.HeightRequest = size;
        // Reloads the delivery by ID on every appearance and rebinds the page to it, assuming the
        // row exists.
        BindingContext = Delivery = _database.Get<Delivery>(Delivery.ID)!;

        // The bar is hidden only when all three hold: no stored signature, no recipient, and fewer
        // than three photos. OnBackButtonPressed uses the same test.
        if (Delivery is { Signature: null, Recipient: null or "" } && Photos.Count < 3)
        {
            NavigationPage.SetHasNavigationBar(this, false);
        }

        // A stored signature is shown as an image and the drawing pad is hidden, so it cannot be
        // drawn again.
        dvSignature.IsVisible = Delivery.Signature is null;
        iSignature.IsVisible = Delivery.Signature is not null;
    }

    private void DrawingViewClear_Clicked(object sender, EventArgs e)
    {
        dvSignature.Lines.Clear();
    }

    private async void DeliveredButtonClicked(object sender, EventArgs e)
    {
        // Checks run in order and stop at the first failure, scrolling to that field. Drawn lines
        // matter only when no signature is stored yet.
        if (dvSignature.Lines.Count == 0 && Delivery.Signature is null)
        {
            await DisplayAlert("Error", "Please enter a signature before saving", "OK");

            await sv.ScrollToAsync(dvSignature, ScrollToPosition.End, true);
            return;
        }
        if (string.IsNullOrEmpty(Delivery.Recipient))
        {
            await DisplayAlert("Error", "Please enter a name before saving", "OK");
            await sv.ScrollToAsync(eRecipient, ScrollToPosition.End, true);
            return;
        }
        if (Photos.Count < 3)
        {
            await DisplayAlert("Error", "Please add at least three photos before saving", "OK");
            await sv.ScrollToAsync(cvPhotos, ScrollToPosition.End, true);
            return;
        }
        if (string.IsNullOrEmpty(edNotes.Text))
        {
            await DisplayAlert("Error", "Please enter a note before saving", "OK");
            await sv.ScrollToAsync(edNotes, ScrollToPosition.End, true);
            return;
        }
        
        // The loading handle is disposed at the end of this block, before the page pops.
        using (await _loading.Show("Saving delivery"))
        {
            Stream? img = null;
            if (Delivery.Signature is null)
            {
                // Renders the strokes onto a white 350x350 canvas. img stays null when a signature
                // already exists.
                img = await DrawingViewService.GetImageStream(ImageLineOptions.FullCanvas(dvSignature.Lines, new Size(350,350), Brush.White, new Size(350, 350)), CancellationToken.None);
            }

            // Each returned delivery gets the same status, note, UTC timestamp, recipient and
            // signature image.
            var deliveries = _function.GetDeliveries(Delivery);

            foreach (var d in deliveries)
            {
                d.DeliveryStatus = DeliveryStatusOptions.DeliveredWithProblem;
                d.Synced = false;
                d.NoteMadeByDriver = edNotes.Text;

                d.DateDelivered = DateTime.UtcNow;
                d.Recipient = Delivery.Recipient;
                _database.Save(d);

                if (d.Signature is null)
                {
                    d.Signature = await _file.SaveDeliverySignature(d, img);
                }
                _database.Update(d);

                // A failed push only shows a toast, and the loop carries on with the next
                // delivery.
                if (await _api.PutDelivery(d))
                {
                    await Toast.Make("Drop data synced", ToastDuration.Short).Show();
                }
                else
                {
                    await Toast.Make("Failed to sync drop will try again later", ToastDuration.Short).Show();
                }
            }
            img?.Dispose();


            foreach (var drop in deliveries)
            {
                // Photo uploads are started without awaiting, so the page closes without waiting
                // for them.
                Task.Run(async () => await _api.PutDeliveryPhotos(drop));
            }

            // A location is added only when the service reports a good fix and a non-null point.
            // The point is saved before the load is updated.
            var (gpsGood, gps) = await _location.GetCurrentLocation();
            if (gpsGood && gps is not null)
            {
                var load = _database.Get<Load>(Delivery.LoadID)!;
                load.Locations.Add(gps);
                _database.Save(gps);
                _database.Update(load);
            }
        }

        await Navigation.PopAsync();
    }

    private async void AddPhoto_Clicked(object sender, EventArgs e)
    {
        // Cancelling or dismissing the sheet matches neither case, so photo stays null and the
        // method returns early.
        var result = await DisplayActionSheet("Add photo", "Cancel", null, new[] {"Take photo", "Pick photo" });

        FileResult? photo = null;

        try
        {
            switch (result)
            {
                case "Take photo":
                    photo = await MediaPicker.Default.CapturePhotoAsync();
                    break;
                case "Pick photo":
                    photo = await MediaPicker.Default.PickPhotoAsync();
                    break;
            }

            if (photo is null)
            {
                return;
            }

            // One stream is opened and passed to SaveDeliveryPhoto for each grouped delivery.
            using var stream = await photo.OpenReadAsync();
            var deliveries = _function.GetDeliveries(Delivery);
            foreach (var d in deliveries)
            {
                var p = await _file.SaveDeliveryPhoto(d, stream);

                // Only the first delivery's photo joins the page collection, so the grid shows one
                // entry per picture.
                if (deliveries.First() == d)
                {
                    Photos.Add(p);
                }

                d.Photos.Add(p);

                _database.Update(d);
            }
        }
        catch (FeatureNotSupportedException _)
        {
            await DisplayAlert("Error", "Photo Gallery not supported", "OK");
        }
        catch (PermissionException _)
        {
            await DisplayAlert("Error", "Please enable camera permissions in settings", "OK");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", ex.Message, "OK");
        }
    }

    private async void Photos_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection at the end raises this handler again with an empty selection, and
        // this return stops a second prompt.
        if(e.CurrentSelection.Count == 0)
            return;

        var remove = await DisplayActionSheet("Remove this photo?", "No", "Yes");
        if (remove == "Yes")
        {
            if (e.CurrentSelection[0] is Photo photo)
            {
                // Deletes the file, then removes the photo from the page list and from every
                // grouped delivery, and finally deletes the Photo row by ID.
                File.Delete(photo.PhotoPath);
                Photos.Remove(photo);

                
                var deliveries = _function.GetDeliveries(Delivery);
                foreach (var d in deliveries)
                {
                    d.Photos.Remove(photo);
   
                    _database.Update(d);
                }
                _database.Delete<Photo>(photo.ID);
            }
        }

        ((sender as CollectionView)!).SelectedItem = null;
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true blocks the default back navigation. The confirmation runs through the
        // dispatcher because this override cannot await, and choosing OK pops the page itself.
        if (Delivery is { Signature: null, Recipient: null or "" } && Photos.Count < 3)
        {
            // Show confirmation dialog
            Dispatcher.Dispatch(async () =>
            {
                var result = await DisplayAlert("Warning", "Leaving this page will lose the signature", "OK", "Cancel");
                if (result)
                {
                    await Navigation.PopAsync();
                }
            });

            // Return true to prevent default back behavior
            return true;
        }

        // Allow default back behavior
        return false;
    }
}
