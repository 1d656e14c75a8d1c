using DeathNotice.Controls;
using DeathNotice.ViewModels;

namespace DeathNotice.Pages;

/// <summary>The main tab after unlock: the nav strip over one pane at a time (Steps, Check, Settings).</summary>
public sealed class MainPage : ContentPage
{
    internal const int StepsPane = 0;
    internal const int CheckPane = 1;
    internal const int SettingsPane = 2;

    /// <summary>
    /// The most recently constructed MainPage; the static members act on it and fall back or do
    /// nothing when none exists.
    /// </summary>
    private static MainPage? _current;
    /// <summary>
    /// Pane shown on the next OnAppearing. ShowPane keeps it equal to the shown pane, so returning
    /// restores the last pane unless SetPendingPane changed it.
    /// </summary>
    private static int _pendingPane;

    private readonly View[] _panes;
    private readonly MainNavStrip _strip;
    private readonly ContentView _host = new();
    /// <summary>
    /// -1 until the first ShowPane, which the constructor makes.
    /// </summary>
    private int _pane = -1;

    public MainPage()
    {
        _current = this;
        var services = App.Services;
        var steps = services.GetRequiredService<StepsViewModel>();
        var settings = services.GetRequiredService<SettingsViewModel>();
        var check = services.GetRequiredService<CheckViewModel>();
        // Must be set before StepsPage is built below: its list uses MessagesViewModel.Steps when
        // present.
        MessagesViewModel = new MessagesPageViewModel(steps);
        SettingsViewModel = settings;
        // Order must match StepsPane, CheckPane and SettingsPane, which index this array.
        _panes =
        [
            TakeContent(new StepsPage(inPageNav: false)),
            HomePage.BuildContent(check),
            TakeContent(new SettingsPage(settings)),
        ];
        Title = "Death Notice";
        _strip = new MainNavStrip();
        DesktopShell.AttachInPageNav(this);
        Content = new VerticalStackLayout { Children = { _strip, _host } };
        ShowPane(StepsPane);
    }

    public static SettingsViewModel? SettingsViewModel { get; private set; }

    public static MessagesPageViewModel? MessagesViewModel { get; private set; }

    private static ShellItem? MainTab => Shell.Current?.Items.FirstOrDefault(i => i.Route == "main");

    /// <summary>The main tab while it shows Steps or Check.</summary>
    public static ShellItem? GuideTab => _current?._pane == SettingsPane ? null : MainTab;

    /// <summary>The main tab while it shows Settings.</summary>
    public static ShellItem? SettingsTab => _current?._pane == SettingsPane ? MainTab : null;

    /// <summary>
    /// Steps when no MainPage exists.
    /// </summary>
    internal static int CurrentPane => _current?._pane ?? StepsPane;

    public static Task GoMainNavStripStepsAsync() => ShowPaneAsync(StepsPane);

    public static Task GoMainNavStripCheckAsync() => ShowPaneAsync(CheckPane);

    public static Task GoMainNavStripSettingsAsync() => ShowPaneAsync(SettingsPane);

    public static void SetPendingPane(int pane) => _pendingPane = pane;

    /// <summary>
    /// Null when no MainPage exists or no pane has been shown yet.
    /// </summary>
    public static object? GetCurrentPaneViewModel() => _current is { _pane: >= 0 } page ? page._panes[page._pane].BindingContext : null;

    /// <summary>Brings the main tab up if another page shows, then runs the navigation.</summary>
    public static async Task TryNavShellAsync(Func<Task> navigate)
    {
        try
        {
            // Switches to the main route only when it exists and another page is in front. Errors
            // from either step go to debug output and are not rethrown.
            if (Shell.Current is { } shell && shell.CurrentPage is not MainPage && MainTab is not null)
                await shell.GoToAsync("//main");
            await navigate();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"MainPage navigation failed: {ex}");
        }
    }

    public static void ShowHelpPopup(string title, string body, string icon)
        => _ = Shell.Current?.CurrentPage?.DisplayAlertAsync($"{icon} {title}", body, "OK");

    /// <summary>
    /// The Check pane's CheckViewModel is refreshed through the HomeViewModel arm.
    /// </summary>
    public Task RefreshDashboardAsync() => _panes[_pane].BindingContext switch
    {
        StepsViewModel steps => steps.RefreshCommand.ExecuteAsync(null),
        HomeViewModel home => home.RefreshCommand.ExecuteAsync(null),
        SettingsViewModel settings => settings.RefreshCommand.ExecuteAsync(null),
        _ => Task.CompletedTask,
    };

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ShowPane(_pendingPane);
    }

    private static Task ShowPaneAsync(int pane) => _current?.ShowPane(pane) ?? Task.CompletedTask;

    private Task ShowPane(int pane)
    {
        _pane = pane;
        _pendingPane = pane;
        _host.Content = _panes[pane];
        _strip.ApplyCurrentHighlight();
        return RefreshDashboardAsync();
    }

    /// <summary>
    /// Detaches the content, since a view can have only one parent. It no longer inherits the
    /// page's binding context, so that context is copied onto it.
    /// </summary>
    private static View TakeContent(ContentPage page)
    {
        var content = page.Content!;
        page.Content = null;
        content.BindingContext = page.BindingContext;
        return content;
    }
}
