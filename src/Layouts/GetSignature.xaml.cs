/*
 * Captures one handwritten signature and a recipient name and applies both to each delivery the
 * page was given. Completing checks both inputs, renders the drawing once to an image stream and
 * saves it through the file service for each delivery. It then records the recipient and
 * signature, updates the database and pops the page.
 */
using CommunityToolkit.Maui.Core.Views;
using CommunityToolkit.Maui.Views;
using Haulier.Database.Models;
using Haulier.Services.Interface;
using System.Diagnostics.CodeAnalysis;

namespace Haulier.Layouts;

public partial class GetSignature : ContentPage
{
    readonly IDatabaseService _database = App.GetService<IDatabaseService>();
    readonly IFileService _file = App.GetService<IFileService>();
    readonly ILoadingService _loading = App.GetService<ILoadingService>();

    [SetsRequiredMembers]
    public GetSignature(List<Delivery> deliveries)
    {
        InitializeComponent();
        Deliveries = deliveries;
        // First throws on an empty list, so callers must pass at least one delivery; the first
        // delivery's recipient pre-fills the name.
        eRecipient.Text = Deliveries.First().Recipient;
    }

    public required List<Delivery> Deliveries { get; init; }

    async void CompleteButtonClicked(object sender, EventArgs e)
    {
        if (dvSignature.Lines.Count == 0)
        {
            await DisplayAlert("Error", "Please enter a signature before saving", "OK");
            return;
        }

        if (String.IsNullOrWhiteSpace(eRecipient.Text))
        {
            await DisplayAlert("Error", "Please enter a name before saving", "OK");
            return;
        }

        // The loading indicator stays up until this block ends, covering the rendering and every
        // save.
        using (await _loading.Show())
        {
            using Stream img = await DrawingViewService.GetImageStream(ImageLineOptions.FullCanvas(dvSignature.Lines, new(300, 300), Brush.White, new(300, 300)));

            foreach (Delivery delivery in Deliveries)
            { 
                Signature signature = await _file.SaveDeliverySignature(delivery, img);
                delivery.Recipient = eRecipient.Text;
                delivery.Signature = signature;
                _database.Update(delivery);
            }
        }
        await Navigation.PopAsync();
    }

    void DrawingViewClear_Clicked(object sender, EventArgs e)
    {
        dvSignature.Lines.Clear();
    }

}
