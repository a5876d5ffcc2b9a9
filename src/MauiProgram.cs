/*
 * Builds the MAUI app. It wires in the community toolkit, popup navigation and the Syncfusion
 * handlers, then registers each service interface as a singleton, so App.GetService and the pages
 * share one instance of each.
 */
using CommunityToolkit.Maui;
using Haulier.Services.Interface;
using Microsoft.Extensions.DependencyInjection;
using Mopups.Hosting;
using Syncfusion.Maui.Core.Hosting;
using Syncfusion.Maui.Toolkit.Hosting;

namespace Haulier;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureMopups()
            .ConfigureSyncfusionToolkit()
            .ConfigureSyncfusionCore();

        // Singletons are built on first resolve. A service whose constructor takes another
        // interface, such as the email and file services taking the database, gets it from this
        // same container, so the order of these lines does not matter.
        builder.Services.AddSingleton<ISettingsService, Services.SettingsService>();
        builder.Services.AddSingleton<ILoggerService, Services.LoggerService>();
        builder.Services.AddSingleton<IRefreshTokenService, Services.RefreshTokenService>();
        builder.Services.AddSingleton<ILoadingService, Services.LoadingService>();
        builder.Services.AddSingleton<ILocationService, Services.LocationService>();
        builder.Services.AddSingleton<IDatabaseService, Services.DatabaseService>();
        builder.Services.AddSingleton<IFileService, Services.FileService>();
        builder.Services.AddSingleton<IFunctionsService, Services.FunctionsService>();
        builder.Services.AddSingleton<IDownloadStatusService, Services.DownloadStatusService>();
        builder.Services.AddSingleton<IAPIService, Services.APIService>();
        builder.Services.AddSingleton<IEmailService, Services.EmailService>();

        return builder.Build();
    }
}
