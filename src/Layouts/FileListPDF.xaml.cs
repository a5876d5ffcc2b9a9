/*
 * MAUI content page that keeps the delivery passed to its constructor, for use by its XAML layout.
 */
using System.Diagnostics.CodeAnalysis;
using Haulier.Database.Models;
namespace Haulier.Layouts;

public partial class FileListPDF : ContentPage
{
	public required Delivery Delivery { get; init; }

	/// <summary>
	/// Lets callers construct the page without an object initializer, because this constructor
	/// assigns the required Delivery itself.
	/// </summary>
	[SetsRequiredMembers]
	public FileListPDF(Delivery delivery)
	{
		InitializeComponent();
		Delivery = delivery;
	}

	void ListViewItemTapped(object sender, ItemTappedEventArgs args)
	{

	}
}
