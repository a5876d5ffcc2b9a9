/*
 * Page built around one Load. Each time it appears it opens CheckDriver as a modal until the
 * load's driver details are marked checked. Its button shows a closing message and then pops the
 * page.
 */
using Haulier.Database.Models;

namespace Haulier.Layouts;

public partial class TransferLoad : ContentPage
{
    private readonly Load load;
    public TransferLoad(Load load)
    {
        InitializeComponent();
        this.load = load;
    }

    private async void Delivered_Clicked(object sender, EventArgs e)
    {
        await DisplayAlert("Load Complete", "Thank you for using the Melnonia Delivery App", "OK");
        await Navigation.PopAsync();
    }

    protected override async void OnAppearing()
    {
        if (!load.DriverDetailsChecked)
        {
            await Navigation.PushModalAsync(new CheckDriver(load));
        }
        base.OnAppearing();
    }
}
