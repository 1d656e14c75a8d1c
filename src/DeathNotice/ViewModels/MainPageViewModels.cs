using System.Collections;
using DeathNotice.Data;

namespace DeathNotice.ViewModels;

/// <summary>The main tab's Check pane: the guide progress of the home page.</summary>
public partial class CheckViewModel(AppDatabase database) : HomeViewModel(database);

public static class MainPageViewModel
{
    /// <summary>
    /// An exact, case-sensitive match against one literal. Any other text returns false.
    /// </summary>
    public static bool IsSettingsNavText(string text) => text == "Настройки";
}

/// <summary>The Steps pane's list, and which pane a nav-strip tap returns to.</summary>
public sealed class MessagesPageViewModel(StepsViewModel steps)
{
    public IEnumerable Steps => steps.Steps;

    /// <summary>
    /// Settings is tested first. Any other view model, including null, maps to the Steps pane.
    /// </summary>
    public static int GuidePaneIndexForViewModel(object? viewModel)
        => viewModel is SettingsViewModel ? Pages.MainPage.SettingsPane : viewModel is CheckViewModel ? Pages.MainPage.CheckPane : Pages.MainPage.StepsPane;

    /// <summary>
    /// Off the guide tab, the pane always returns to Steps.
    /// </summary>
    public static int GuidePaneIndexForTab(bool onGuideTab)
        => onGuideTab ? Pages.MainPage.CurrentPane : Pages.MainPage.StepsPane;
}
