using DeathNotice.Data;
using DeathNotice.Pages;
using DeathNotice.Services;
using DeathNotice.ViewModels;
using Microsoft.Maui.LifecycleEvents;
using SQLitePCL;
using System;
using System.Linq;

namespace DeathNotice;

public static class MauiProgram {
  public static MauiApp CreateMauiApp() {
    Batteries_V2.Init();

#if MACCATALYST
    SafeAppleAppInfo.Install();   // ← must be before builder.Build()
#endif

    var builder = MauiApp.CreateBuilder()
      .UseMauiApp<App>()
      .ConfigureFonts(fonts => {
        fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
        fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
      })
#if MACCATALYST
      .ConfigureLifecycleEvents(events => events.AddAppleSceneCallbacks()) // Scene connected
#endif
      ;

    // ── Core services (singletons) ────────────────────────────────────────────
    //
    // AppSettings: loaded from disk at startup; registered as singleton so every
    //   service and ViewModel resolves the same instance.
    // DatabaseService: owns the SQLite connection; singleton avoids reconnecting.
    // DocumentParserService: stateless text processor; singleton is fine.
    builder.Services.AddSingleton(AppSettings.Load());
    builder.Services.AddSingleton<AppDatabase>();
    builder.Services.AddSingleton<VaultCryptoService>();
    builder.Services.AddSingleton<SessionService>();
    builder.Services.AddSingleton<VaultService>();
    builder.Services.AddSingleton<DialogService>();
    builder.Services.AddSingleton<DataBackupService>();
    builder.Services.AddSingleton<CloudBackupService>();
    builder.Services.AddSingleton<DocumentStorageService>();
    builder.Services.AddSingleton<BrandService>();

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

    // The steps list is shared by the Steps pane and the GuideView route.
    builder.Services.AddSingleton<StepsViewModel>();

    // Transient page registrations — Shell routes navigate to fresh instances.
    builder.Services.AddTransient<SettingsPage>();
    builder.Services.AddTransient<GatePage>();
    builder.Services.AddTransient<HomePage>();
    builder.Services.AddTransient<AccountsPage>();
    builder.Services.AddTransient<AccountEditPage>();
    builder.Services.AddTransient<AccountDetailPage>();
    builder.Services.AddTransient<CategoriesPage>();
    builder.Services.AddTransient<ContactsPage>();
    builder.Services.AddTransient<ContactEditPage>();
    builder.Services.AddTransient<DocumentsPage>();
    builder.Services.AddTransient<DocumentViewPage>();
    builder.Services.AddTransient<Views.DocumentEditorPage>();
    builder.Services.AddTransient<StepEditPage>();

    // Transient ViewModel registrations.
    builder.Services.AddTransient<GateViewModel>();
    builder.Services.AddTransient<SetupWizardViewModel>();
    builder.Services.AddTransient<HomeViewModel>();
    builder.Services.AddTransient<CheckViewModel>();

    builder.Services.AddTransient<SettingsViewModel>();

    builder.Services.AddTransient<AccountsViewModel>();
    builder.Services.AddTransient<AccountEditViewModel>();
    builder.Services.AddTransient<AccountDetailViewModel>();
    builder.Services.AddTransient<CategoriesViewModel>();
    builder.Services.AddTransient<ContactsViewModel>();
    builder.Services.AddTransient<ContactEditViewModel>();
    builder.Services.AddTransient<DocumentsViewModel>();
    builder.Services.AddTransient<DocumentViewViewModel>();
    builder.Services.AddTransient<StepEditViewModel>();

    var app = builder.Build();

    // ── Service provider ──────────────────────────────────────────────────────
    // Provides MAUI DI to code outside constructor injection.
    App.Services = app.Services;

    // Ensure the on-disk database reflects any columns added since
    // the file was first created.
    _ = app.Services.GetRequiredService<AppDatabase>().InitializeAsync();

    // Attach the SQLite-backed resolver now that ContactsRepository is available.
    var repo = app.Services.GetRequiredService<ContactsRepository>();
    PersonContactResolver.AttachRepository(repo);

    // Fire-and-forget: seed the repository in the background.  App continues immediately.
    _ = app.Services.GetRequiredService<DataFilesWatcherService>().SeedAsync();

    // Report whether backup is configured for this install.
    var settings = app.Services.GetRequiredService<AppSettings>();
    var backupStatus = BackupLocationHelper.GetBackupPathStatus(settings);

    if (!BackupLocationHelper.IsDeviceDatabaseAccessible()) {
      _ = ErrorHandler.DisplayError("The app's internal database is not accessible", BackupLocationHelper.GetDiagnosticMessage());
    }
    Microsoft.Maui.Controls.Application.Current?.OpenWindow(new Window(new AppShell()));
    return app;
  }
}
