/*
 * Popup page that shows a status text, passed in at construction, in its label.
 */
using Mopups.Pages;

namespace Haulier.Layouts;

public partial class LoadingPopup : PopupPage
{
    public LoadingPopup(string status)
    {
        InitializeComponent();
        lStatus.Text = status;
    }
}
