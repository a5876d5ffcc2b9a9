/*
 * Starts the app by storing the installed version string in the shared settings service, then
 * opens the login page inside a navigation stack.
 */
using Haulier.Layouts;
using Haulier.Services.Interface;

namespace Haulier;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();

        GetService<ISettingsService>().VersionNumber = AppInfo.Current.VersionString;

        MainPage = new NavigationPage(new Login());
    }

    public static T GetService<T>()
        => (T)IPlatformApplication.Current!.Services.GetService(typeof(T))!;
}
