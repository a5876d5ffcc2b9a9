/*
 * Records proof of delivery for a drop: a drawn signature, a recipient name and at least three
 * photos. The constructor copies the delivery's photos and titles the page, and OnAppearing
 * reloads the delivery from the local database and sizes the signature pad. The photo add and
 * remove handlers apply each change to every delivery that GetDeliveries returns for this
 * delivery. The Delivered handler checks the three requirements and marks, saves and sends each of
 * those deliveries to the API. It then starts the photo uploads in the background, logs the
 * current location on the load and closes the page.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Views;
using CommunityToolkit.Maui.Views;
using Haulier.Database.Models;
using Haulier.Services.Interface;
namespace Haulier.Layouts;

public partial class DeliverySuccess : ContentPage
{
    /// <summary>
    /// The setter is public but the getter is private. OnAppearing replaces this with a fresh copy
    /// from the database, so fields bound to the page edit that copy.
    /// </summary>
    public required Delivery Delivery { private get; set; }
    private ObservableCollection<Photo> _photos = new ObservableCollection<Photo>();
    public ObservableCollection<Photo> Photos
    {
        get
        {
            return _photos;
        }
        set
        {
            _photos = value;
            // Raising the notification lets cvPhotos, whose BindingContext is this page, pick up a
            // replaced collection.
            OnPropertyChanged(nameof(Photos));
        }
    }
    private readonly IAPIService _api = App.GetService<IAPIService>()!;
    private readonly IDatabaseService _database = App.GetService<IDatabaseService>()!;
    private readonly ILoadingService _loading = App.GetService<ILoadingService>()!;
    private readonly IFileService _file = App.GetService<IFileService>()!;
    private readonly ILocationService _location = App.GetService<ILocationService>()!;
    private readonly IFunctionsService _function = App.GetService<IFunctionsService>()!;
    [SetsRequiredMembers]
    public DeliverySuccess(Delivery delivery)
    {
        InitializeComponent();
        Delivery = delivery;
        // Builds a new collection, so adding to Photos does not change delivery.Photos.
        // AddPhoto_Clicked therefore adds each photo to both.
        Photos = delivery.Photos.Count > 0 ? new ObservableCollection<Photo>(delivery.Photos) : new ObservableCollection<Photo>();
        cvPhotos.BindingContext = this;
        // Counts distinct SiteNid values among the load's deliveries, so several deliveries to one
        // site count as one drop. For example, five deliveries across three sites gives "Drop n of
        // 3".
        var amount = _database.Get<Delivery>(d => d.LoadID == Delivery.LoadID).GroupBy(d => d.SiteNid).Count();
        Title = $"Drop {Delivery.SortedIndex} of {amount} : Load {Delivery.Load.Title}";

    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        var screenWidth = DeviceDisplay.Current.MainDisplayInfo.Width;
        var screenHeight = DeviceDisplay.Current.MainDisplayInfo.Height;
        double densityScreenWidth = screenWidth / DeviceDisplay.Current.MainDisplayInfo.Density;
        double densityScreenHeight = screenHeight / DeviceDisplay.Current.MainDisplayInfo.Density;

        // For example, a 1080x2400 pixel display at density 3 gives 360x800 units. 80% of 360 is
        // 288, so the pad is 288 units square.
        var smallerSide = (int)Math.Round(Math.Min(densityScreenWidth, densityScreenHeight) * 0.8);
        dvSignature.WidthRequest = dvSignature.HeightRequest = smallerSide;
        // Reloads by ID so the page shows the stored state, such as a signature saved on an
        // earlier visit. BindingContext and Delivery share this one instance.
        BindingContext = Delivery = _database.Get<Delivery>(Delivery.ID);
        // The bar is hidden only while nothing has been entered, which is the same condition under
        // which OnBackButtonPressed asks before leaving.
        if (Delivery.Signature == null && Photos.Count < 3 && string.IsNullOrEmpty(Delivery.Recipient))
        {
            NavigationPage.SetHasNavigationBar(this, false);
        }
        // An existing signature is shown as an image in place of the pad, and the Delivered check
        // then accepts an empty pad.
        dvSignature.IsVisible = Delivery.Signature == null;
        iSignature.IsVisible = Delivery.Signature != null;
    }
    private void DrawingViewClear_Clicked(object sender, EventArgs e)
    {
        dvSignature.Lines.Clear();
    }
    private async void DeliveredButtonClicked(object sender, EventArgs e)
    {
        // The checks run in order and stop at the first missing item, scrolling to its field.
        if (dvSignature.Lines.Count == 0 && Delivery.Signature == null)
        {
            await DisplayAlert("Error", "Please enter a signature before saving", "OK");
            await sv.ScrollToAsync(dvSignature, ScrollToPosition.Center, true);
            return;
        }
        if (string.IsNullOrEmpty(Delivery.Recipient))
        {
            await DisplayAlert("Error", "Please enter a name before saving", "OK");
            await sv.ScrollToAsync(eRecipient, ScrollToPosition.Center, true);
            return;
        }
        if (Photos.Count < 3)
        {
            await DisplayAlert("Error", "Please add at least three photos before saving", "OK");
            await sv.ScrollToAsync(cvPhotos, ScrollToPosition.Center, true);
            return;
        }
        using (await _loading.Show("Saving delivery"))
        {
            Stream? img = null;
            if (Delivery.Signature == null)
            {
                // The pad's lines are rendered once to a 350x350 image on white. The same stream
                // is then used for every delivery below that has no signature yet.
                img = await DrawingViewService.GetImageStream(ImageLineOptions.FullCanvas(dvSignature.Lines, new Microsoft.Maui.Graphics.Size(350, 350), Brush.White, canvasSize: new Microsoft.Maui.Graphics.Size(350, 350)), CancellationToken.None);
            }
            var deliveries = _function.GetDeliveries(Delivery);
            foreach (var drop in deliveries)
            {
                drop.DeliveryStatus = DeliveryStatusOptions.Delivered;
                // Synced is set false before the upload. A failed PutDelivery only shows a toast,
                // and the page still closes afterwards.
                drop.Synced = false;
                drop.DateDelivered = DateTime.UtcNow;
                drop.Recipient = Delivery.Recipient;
                _database.Save(drop);
                if (drop.Signature == null)
                {
                    drop.Signature = await _file.SaveDeliverySignature(drop, img!);
                }
                _database.Update(drop);
                if (await _api.PutDelivery(drop))
                {
                    await Toast.Make("Drop data synced").Show();
                }
                else
                {
                    await Toast.Make("Failed to sync drop will try again later").Show();
                }
            }
            // The stream is disposed only after the loop, because every delivery's signature is
            // written from it.
            img?.Dispose();
            foreach (var drop in deliveries)
            {
                // The photo uploads are not awaited, so the page closes without waiting for them
                // and their outcome is not reported here.
                _ = Task.Run(async () =>
                {
                    await _api.PutDeliveryPhotos(drop);
                });
            }
            // The location is added to the load only when the lookup succeeds; otherwise this step
            // is skipped without a message.
            var (result, location) = await _location.GetCurrentLocation();
            if (result && location != null)
            {
                var load = _database.Get<Load>(Delivery.LoadID);
                load.Locations.Add(location);
                _database.Save(location);
                _database.Update(load);
            }
        }
        // The page pops after the loading scope has been disposed.
        await Navigation.PopAsync();
    }
    private async void AddPhoto_Clicked(object sender, EventArgs e)
    {
        var action = await DisplayActionSheet("Add photo", "Cancel", null, "Take photo", "Pick photo");
        FileResult? photo = null;
        try
        {
            // Cancel or a dismissed sheet matches no case, so photo stays null and the method
            // returns below.
            switch (action)
            {
                case "Take photo":
                    {
                        photo = await MediaPicker.Default.CapturePhotoAsync();
                        break;
                    }
                case "Pick photo":
                    {
                        photo = await MediaPicker.Default.PickPhotoAsync();
                        break;
                    }
            }

            if (photo == null)
            {
                return;
            }
            using (var stream = await photo.OpenReadAsync())
            {
                var deliveries = _function.GetDeliveries(Delivery);
                foreach (var d in deliveries)
                {
                    // The same open stream is passed for each delivery, and each call returns its
                    // own Photo.
                    var p = await _file.SaveDeliveryPhoto(d, stream);
                    // Only the first delivery's Photo goes into Photos, so the grid shows each
                    // picture once.
                    if (deliveries.First() == d)
                    {
                        Photos.Add(p);
                    }
                    d.Photos.Add(p);
                    _database.Update(d);
                }
            }
        }
        catch (FeatureNotSupportedException)
        {
            // This also shows when the device cannot take photos.
            await DisplayAlert("Error", "Photo Gallery not supported", "OK");
        }
        catch (PermissionException)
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
        // Clearing SelectedItem at the end raises this event again with an empty selection. This
        // return stops that second event from prompting.
        if (e.CurrentSelection.Count == 0)
        {
            return;
        }
        // "No" is the cancel button and "Yes" the destructive one.
        var action = await DisplayActionSheet("Remove this photo?", "No", "Yes");
        if (action == "Yes")
        {
            if (e.CurrentSelection[0] is Photo photo)
            {
                // Deletes the file of the selected Photo, which is the first delivery's copy shown
                // in the grid.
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
        (sender as CollectionView)!.SelectedItem = null;
    }
    protected override bool OnBackButtonPressed()
    {
        // Returning true cancels the back press, and the page pops only if the user confirms. Once
        // anything has been entered, returning false allows the default back navigation.
        if (Delivery.Signature == null && Photos.Count < 3 && string.IsNullOrEmpty(Delivery.Recipient))
        {
            Dispatcher.Dispatch(async () =>
            {
                if (await DisplayAlert("Warning", "Leaving this page will lose the signature", "OK", "Cancel"))
                {
                    await Navigation.PopAsync();
                }
            });
            return true;
        }
        return false;
    }
}
