using DeathNotice.Pages;
using DeathNotice.Services;
using Microsoft.Maui.LifecycleEvents;
using SQLitePCL;
using System;
using System.Linq;

namespace DeathNotice;

public static class MauiProgram {
  public static MauiApp CreateMauiApp() {
    Batteries_V2.Init();

    SafeAppleAppInfo.Install();   // ← must be before builder.Build()

    var builder = MauiApp.CreateBuilder()
      .UseMauiApp<App>()
      .ConfigureFonts(fonts => {
        fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
        fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
      })
      .ConfigureLifecycleEvents(events => events.AddAppleSceneCallbacks()); // Scene connected

    // ── Core services (singletons) ────────────────────────────────────────────
    //
    // AppSettings: loaded from disk at startup; registered as singleton so every
    //   service and ViewModel resolves the same instance.
    // DatabaseService: owns the SQLite connection; singleton avoids reconnecting.
    // DocumentParserService: stateless text processor; singleton is fine.
    builder.Services.AddSingleton(AppSettings.Load());
    builder.Services.AddSingleton<DatabaseService>();
    builder.Services.AddSingleton<DocumentParserService>();

    builder.Services.AddHttpClient<TelegramService>(client => {
      client.Timeout = TimeSpan.FromSeconds(30);
    });

    // ContactsRepository: SQLite-backed person lookup.
    // PersonContactResolver.AttachRepository() must be called post-build so the
    // static resolver switches to DB lookups.
    builder.Services.AddSingleton<ContactsRepository>();
    builder.Services.AddSingleton<DataFilesWatcherService>();

    // ── Pages and ViewModels ──────────────────────────────────────────────────
    //
    // MainPage is the Shell tab target — register it as a singleton so the
    //   Shell host and any programmatic references to Shell.Current.CurrentPage
    //   share the same instance.
    builder.Services.AddSingleton<MainPage>();

    // DataAnalyticsPage is the Shell /analytics tab.
    builder.Services.AddSingleton<DataAnalyticsPage>();
    builder.Services.AddSingleton<DataAnalyticsViewModel>();

    // Transient page registrations — Shell routes navigate to fresh instances.
    builder.Services.AddTransient<SettingsPage>();
    builder.Services.AddTransient<OfficersPage>();
    builder.Services.AddTransient<ArchiveBrowserPage>();

    // Transient ViewModel registrations.
    builder.Services.AddTransient<DataAnalyticsViewModel>();

    builder.Services.AddTransient<SettingsViewModel>();

    builder.Services.AddTransient<OfficersViewModel>();

    builder.Services.AddTransient<ArchiveBrowserViewModel>();

    var app = builder.Build();

    // ── Service provider ──────────────────────────────────────────────────────
    // Provides MAUI DI to code outside constructor injection.
    App.Services = app.Services;

    // Ensure the on-disk database reflects any columns added since
    // the file was first created.
    _ = app.Services.GetRequiredService<DatabaseService>().MigrateSchemaAsync();

    // Attach the SQLite-backed resolver now that ContactsRepository is available.
    var repo = app.Services.GetRequiredService<ContactsRepository>();
    PersonContactResolver.AttachRepository(repo);

    // Fire-and-forget: seed the repository in the background.  App continues immediately.
    _ = app.Services.GetRequiredService<DataFilesWatcherService>().SeedAsync();

    // Report whether backup is configured for this install.
    var settings = app.Services.GetRequiredService<AppSettings>();
    var backupStatus = BackupLocationHelper.GetBackupPathStatus(settings);

    if (!BackupLocationHelper.IsDevcietDatabaseAccessible()) {
      _ = ErrorHandler.DisplayError("The app's internal database is not accessible", BackupLocationHelper.GetDiagnosticMessage());
    }
    Microsoft.Maui.Controls.Application.Current?.OpenWindow(new Window(new AppShell()));
    return app;
  }
}
