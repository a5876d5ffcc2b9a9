/*
 * Shows one delivery drop and records it as delivered. The constructor titles the page with the
 * drop's position among the load's distinct sites. OnAppearing reloads the delivery from the local
 * database, so the signature and photo checks read stored data rather than the object first passed
 * in. The photo and signature buttons, and the multi-drop save, act on every delivery sharing this
 * drop's site and load. Saving needs a signature and at least three photos, then stores each
 * delivery locally before sending it and its photos to the API.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Haulier.Database.Models;
using Haulier.Services.Interface;

namespace Haulier.Layouts;

public partial class DropDelivered : ContentPage, INotifyPropertyChanged
{
    private readonly IAPIService _api = App.GetService<IAPIService>();
    private readonly IDatabaseService _database = App.GetService<IDatabaseService>();
    private readonly ILoadingService _loading = App.GetService<ILoadingService>();

    public required Delivery Delivery { private get; set; }

    [SetsRequiredMembers]
    public DropDelivered(Delivery delivery)
    {
        InitializeComponent();
        BindingContext = Delivery = delivery;

        // Counts distinct sites rather than deliveries, e.g. five deliveries across three sites
        // give "Drop 2 of 3".
        var drops = _database.Get<Delivery>(d => d.LoadID == Delivery.LoadID).GroupBy(d => d.SiteNid).Count();

        Title = $"Drop {Delivery.SortedIndex} of {drops} : Load {Delivery.Load.Title}";

    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Replaces the bound instance with the stored copy, e.g. on returning from the photo or
        // signature pages.
        Delivery = _database.Get<Delivery>(Delivery.ID);
    }

    private async void AddPhotos_Clicked(object sender, EventArgs e)
    {
        (sender as Button).IsEnabled = false;

        // Selects every delivery at this site within this load, so one set of photos covers all of
        // them.
        var actionableDrops = _database.Get<Delivery>(d => d.SiteNid == Delivery.SiteNid && Delivery.LoadID == d.LoadID);

        await Navigation.PushModalAsync(new PhotoGallery(actionableDrops));
        (sender as Button).IsEnabled = true;
    }
    private async void AddSignature_Clicked(object sender, EventArgs e)
    {
        (sender as Button).IsEnabled = false;

        var actionableDrops = _database.Get<Delivery>(d => d.SiteNid == Delivery.SiteNid && Delivery.LoadID == d.LoadID);

        await Navigation.PushAsync(new GetSignature(actionableDrops));
        (sender as Button).IsEnabled = true;
    }

    private async void DeliveredButtonClicked(object sender, EventArgs e)
    {

        if (Delivery.Signature is null)
        {
            await DisplayAlert("Error", "Please enter a signature before saving", "OK");
            return;
        }
        if (Delivery.Photos.Count < 3)
        {
            await DisplayAlert("Error", "Please add at least three photos before saving", "OK");
            return;
        }

        using (await _loading.Show())
        {
            // Only this drop's signature and photos were checked, yet all deliveries at the site
            // are marked delivered.
            if (Delivery.MultiDrop)
            {
                var drops = _database.Get<Delivery>(d => d.SiteNid == Delivery.SiteNid && Delivery.LoadID == d.LoadID);

                foreach (var drop in drops)
                {
                    drop.DeliveryStatus = DeliveryStatusOptions.Delivered;
                    // Marked unsynced and saved before any network call, so the local record
                    // changes even if PutDelivery returns false, which only skips the toast.
                    drop.Synced = false;
                    drop.DateDelivered = DateTime.Now;

                    _database.Save(drop);

                    if (await _api.PutDelivery(drop))
                    {
                        await Toast.Make("Drop data synced").Show();
                    }

                    await System.Threading.Tasks.Task.Run(async () =>
                    {
                        await _api.PutDeliveryPhotos(drop);
                    });

                }
            }
            else
            {
                Delivery.DeliveryStatus = DeliveryStatusOptions.Delivered;
                Delivery.Synced = false;
                Delivery.DateDelivered = DateTime.Now;

                _database.Save(Delivery);

                if (await _api.PutDelivery(Delivery))
                {
                    await Toast.Make("Drop data synced").Show();
                }

                await Task.Run(async () =>
                {
                    await _api.PutDeliveryPhotos(Delivery);
                });
            }
        }
        // Runs after the using block has closed the loading indicator.
        await Navigation.PopAsync();
    }
}
