/*
 * Shows one delivery and opens the delivered, problem or missed page for it. The title counts the
 * load's drops as distinct sites. Each time the page reappears, the delivery is read again by ID,
 * so edits saved on a pushed page show on return.
 */
using Haulier.Database.Models;
using Haulier.Services.Interface;

namespace Haulier.Layouts;

public partial class DeliveryDetail : ContentPage
{
    private readonly IDatabaseService _database = App.GetService<IDatabaseService>();
    private Delivery _delivery;

    public DeliveryDetail(Delivery delivery)
    {
        InitializeComponent();
        BindingContext = _delivery = delivery;

        // For example, five deliveries of one load spread over three sites give three drops.
        var drops = _database.Get<Delivery>(d => d.LoadID == delivery.LoadID).GroupBy(d => d.SiteNid).Count();
        Title = $"Drop {delivery.SortedIndex} of {drops} : {delivery.SiteAddress}";
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        BindingContext = _delivery = _database.Get<Delivery>(_delivery.ID);
    }

    private async void Delivered_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new DeliverySuccess(_delivery));

    private async void Problem_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new DeliveryProblem(_delivery));

    private async void Missed_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new DeliveryMissed(_delivery));
}
