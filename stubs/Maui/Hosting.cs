// Stand-in for MAUI's hosting (MauiApp, its builder and services) and its Android hosting (MauiApplication,
// MauiAppCompatActivity): the application is built, then the activity shows its main page.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiApp
    {
        internal MauiApp(IServiceProvider services) => Services = services;
        public IServiceProvider Services { get; }
        public static MauiAppBuilder CreateBuilder() => new();
    }

    public sealed class MauiAppBuilder
    {
        public IServiceCollection Services { get; } = new ServiceCollection();

        public MauiAppBuilder UseMauiApp<TApp>() where TApp : Application
        {
            Services.AddSingleton<Application, TApp>();
            return this;
        }

        public MauiApp Build() => new(Services.BuildServiceProvider());
    }
}

namespace Microsoft.Maui
{
    using Microsoft.Maui.Hosting;

    public interface IPlatformApplication
    {
        static IPlatformApplication? Current { get; set; }
        IServiceProvider Services { get; }
    }

    /// <summary>
    /// Both constructor arguments are ignored here, whereas in MAUI they are passed on to the
    /// Android application base.
    /// </summary>
    public abstract class MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : Android.Content.Context, IPlatformApplication
    {
        public IServiceProvider Services { get; private set; } = null!;
        protected abstract MauiApp CreateMauiApp();

        public virtual void OnCreate()
        {
            IPlatformApplication.Current = this;
            Services = CreateMauiApp().Services;
            Application.Current = Services.GetRequiredService<Application>();
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        /// <summary>Shows the application's main page.</summary>
        protected override void OnCreate(Android.OS.Bundle? savedInstanceState)
        {
            var root = Application.Current!.MainPage!;
            // Here the page, or a NavigationPage's root, is pushed onto the shared navigator
            // instead of becoming the activity's content.
            StandIn.Device.Nav.PushAsync(root is NavigationPage nav ? nav.RootPage : root);
        }

        public void Start() => OnCreate(null);
    }
}
