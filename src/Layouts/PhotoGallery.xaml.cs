/*
 * A page for viewing, adding and removing photos that belong either to a list of deliveries or to
 * a single load. Each constructor sets only one of Deliveries or Load, and the handlers check
 * which is non-null to pick the mode. New photos come from the camera or gallery, are saved
 * through the file service, and are added both to the owning model and to the bound Photos
 * collection before the model is updated in the database. Removing a photo deletes its file,
 * detaches it from every owner and deletes its row. Saving uploads through the API and closes the
 * modal.
 */
using System.Collections.ObjectModel;
using Haulier.Database.Models;
using Haulier.Services.Interface;

namespace Haulier.Layouts;

public partial class PhotoGallery : ContentPage
{
    private readonly IDatabaseService _database = App.GetService<IDatabaseService>();
    private readonly IFileService _file = App.GetService<IFileService>();
    private readonly IAPIService _api = App.GetService<IAPIService>();
    private readonly ISettingsService _settings = App.GetService<ISettingsService>();

    public ObservableCollection<Photo> Photos { get; private set; }
    private readonly List<Delivery> Deliveries;
    private readonly Load Load;

    public PhotoGallery(List<Delivery> deliveries)
    {
        InitializeComponent();

        this.Deliveries = deliveries;

        // Only the first delivery's photos are shown, and First() throws if the list is empty.
        Photos = deliveries.First().Photos != null && deliveries.First().Photos.Count > 0 ?
            new ObservableCollection<Photo>(deliveries.First().Photos) :
            new ObservableCollection<Photo>();

        OnPropertyChanged(nameof(Photos));
        BindingContext = this;
    }

    public PhotoGallery(Load load)
    {
        InitializeComponent();

        this.Load = load;

        Photos = load.Photos != null && load.Photos.Count > 0 ?
            new ObservableCollection<Photo>(load.Photos) :
            new ObservableCollection<Photo>();

        OnPropertyChanged(nameof(Photos));
        BindingContext = this;
    }

    async void ListViewItemTapped(object? sender, ItemTappedEventArgs e)
    {
        if (await DisplayActionSheet("Remove this photo?", "No", "Yes") == "Yes")
        {
            Photo photo = (Photo)e.Item;

            File.Delete(photo.PhotoPath);

            Photos.Remove(photo);

            // Each delivery is written back to the database after the photo is detached from it.
            if (Deliveries != null)
            {
                foreach (Delivery d in Deliveries)
                {
                    d.Photos.Remove(photo);
                    _database.Update(d);
                }
            }

            Load?.Photos.Remove(photo);

            // The photo's own row is deleted after it is detached from its owners.
            _database.Delete<Photo>(photo.ID);

            OnPropertyChanged(nameof(Photos));
        }
    }

    async void OnSaveButtonClicked(object sender, EventArgs e)
    {
        // Outside MelnoniaMode at least three photos are required. For example, with two photos
        // the alert is shown and the page stays open.
        if (!_settings.MelnoniaMode && Photos.Count < 3)
        {
            await DisplayAlert("Error", "Please add at least 3 photos", "OK");
            return;
        }

        if (Load != null)
        {
            await _api.PutLoadPhotos(Load);
        }

        // Delivery photos are uploaded only in MelnoniaMode, while load photos are uploaded in
        // either mode.
        if (Deliveries != null && _settings.MelnoniaMode)
        {
            foreach (Delivery d in Deliveries)
            {
                await _api.PutDeliveryPhotos(d);
            }
        }

        await Navigation.PopModalAsync();
    }

    async void SavePhoto(FileResult? photo)
    {
        // A null result means the picker returned nothing or threw, so nothing is saved.
        if (photo == null)
            return;

        using (Stream stream = await photo.OpenReadAsync())
        {
            if (Deliveries != null)
            {
                foreach (Delivery d in Deliveries)
                {
                    Photo p = await _file.SaveDeliveryPhoto(d, stream);

                    // Each delivery gets its own saved Photo, but only the first delivery's copy
                    // is added to the display. This matches the constructor, which shows only that
                    // delivery's photos.
                    if (Deliveries.First() == d)
                    {
                        Photos.Add(p);
                    }

                    d.Photos.Add(p);

                    _database.Update(d);
                }
            }
            else if (Load != null)
            {
                Photo photoLoad = await _file.SaveLoadPhoto(Load, stream);

                Load.Photos.Add(photoLoad);

                Photos.Add(photoLoad);

                _database.Update(Load);

            }

            OnPropertyChanged(nameof(Photos));
        }
    }

    async void OnGalleryButtonClicked(object sender, EventArgs e)
    {
        FileResult? photo = null;
        try
        {
            photo = await MediaPicker.Default.PickPhotoAsync();
        }
        catch (FeatureNotSupportedException)
        {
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

        // This also runs after a caught error, when photo is still null, so SavePhoto returns at
        // once.
        SavePhoto(photo);
    }

    async void OnPhotoButtonClicked(object sender, EventArgs e)
    {
        FileResult? photo = null;
        try
        {
            photo = await MediaPicker.Default.CapturePhotoAsync();
        }
        catch (FeatureNotSupportedException)
        {
            await DisplayAlert("Error", "Taking photos is not supported on this device. Please use Photo Gallery instead", "OK");
        }
        catch (PermissionException)
        {
            await DisplayAlert("Error", "Please enable camera permissions in settings", "OK");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", ex.Message, "OK");
        }

        // As in the gallery handler, an error leaves photo null and nothing is saved.
        SavePhoto(photo);
    }
}
