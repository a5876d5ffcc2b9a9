/*
 * Popup page whose XAML bindings read from the download status service, which is resolved when the
 * page is created and set as the binding context.
 */
using Haulier.Services.Interface;
using Mopups.Pages;

namespace Haulier.Layouts;

public partial class DownloadStatusPopup : PopupPage
{
    readonly IDownloadStatusService _status = App.GetService<IDownloadStatusService>();

    public DownloadStatusPopup()
    {
        InitializeComponent();
        BindingContext = _status;
    }
}
