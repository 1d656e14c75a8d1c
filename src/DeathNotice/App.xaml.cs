namespace DeathNotice;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class App : Application
{
	// ── Dependency injection service provider ─────────────────────────────────
	// Set by MauiProgram.CreateMauiApp() from the built app's service provider.
	private static IServiceProvider? _services;
	public static IServiceProvider Services { get => _services!; set => _services = value; }

	// ── Version string ────────────────────────────────────────────────────────
	// Shown in the Mac window title.
	public static string DisplayVersion { get; } =
		GetDisplayVersion();

	public App()
	{
		InitializeComponent();
	}

  protected override Window CreateWindow(IActivationState? activationState) {
      var win = new Window(new AppShell()) {
          Title  = DesktopShell.IsMacDesktop ? "Death Notice  v" + DisplayVersion : "Death Notice",
          Width  = 900, Height = 720, MinimumWidth = MacCatalystConstants.WindowDefaultWidth, MinimumHeight = MacCatalystConstants.WindowDefaultHeight,
      };

      if (DesktopShell.IsMacDesktop) {
          win.SizeChanged += OnWindowSizeChanged;

          win.Activated += async (_, _) => {
              if (Microsoft.Maui.Controls.Shell.Current?.CurrentPage is Pages.MainPage mp)
                  await mp.RefreshDashboardAsync();
          };     
      }
     return win;
  }

  private void OnWindowSizeChanged(object? sender, EventArgs e)
      => DesktopShell.UseLockedFlyout((sender as Window)?.Page as Shell, "Death Notice");

	#region Version stamp
	/// <summary>
	/// Builds the display version from the app info or the assembly version.
	/// </summary>
	private static string GetDisplayVersion()
	{
#if MACCATALYST || IOS
		// Apple platforms: use the bundle's display version directly.
		var displayVer = AppInfo.Current.VersionString;
		if (!string.IsNullOrEmpty(displayVer))
			return displayVer;
#endif
		var raw = System.Reflection.Assembly
			.GetExecutingAssembly()
			.GetCustomAttributes(typeof(System.Reflection.AssemblyInformationalVersionAttribute), false)
			.OfType<System.Reflection.AssemblyInformationalVersionAttribute>()
			.FirstOrDefault()?.InformationalVersion;

		if (!string.IsNullOrWhiteSpace(raw))
			return raw;

		var v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
		if (v is not null)
			return $"{v.Major}.{v.Minor}.{v.Build:D6}";
		return "1.0";
	}
	#endregion
}
