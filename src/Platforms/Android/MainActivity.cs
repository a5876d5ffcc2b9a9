/*
 * Main launcher activity. After the normal MAUI start-up, it launches the sync and location
 * foreground services each time it is created.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Haulier.Platforms.Android;

namespace Haulier;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        StartForegroundService(new Intent(this, typeof(SyncService)));
        StartForegroundService(new Intent(this, typeof(Platforms.Android.LocationService)));
    }
}
