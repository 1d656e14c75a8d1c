namespace DeathNotice;

/// <summary>Sizes and nav-bar icons of the desktop head (the Mac window, and the in-page bar on Windows/Linux).</summary>
public static class MacCatalystConstants
{
    public const double WindowDefaultWidth = 760;
    public const double WindowDefaultHeight = 560;

    public const string Home = "house";
    public const string InfoOutline = "info.circle";
    public const string Analytics = "chart.bar";
    public const string Archive = "archivebox";
    public const string Settings = "gearshape";

    /// <summary>Places a nav-bar button in its row and column of the bar.</summary>
    public static void PositionButton(Button button, int row, int column)
    {
        // Rows are passed 1-based and stored 0-based, while columns pass through unchanged. So row
        // 1, column 0 lands in the first cell.
        Grid.SetRow(button, row - 1);
        Grid.SetColumn(button, column);
        // The id keeps the caller's numbering: row 1, column 0 gives "nav-1-0".
        button.StyleId = $"nav-{row}-{column}";
    }
}

public static class MacCatalystConstants_Icons
{
    /// <summary>Gives the root nav buttons the bar's shared look.</summary>
    public static void SetRootNavigationButtons(IList<IView> buttons)
    {
        // Views in the list that are not buttons are left untouched.
        foreach (var button in buttons.OfType<Button>())
        {
            button.CornerRadius = 6;
            button.BorderColor = Color.FromArgb("#CBD6ED");
        }
    }

    public static void SetupTitleControls(HorizontalStackLayout bar)
    {
        bar.Spacing = 6;
        bar.Padding = new Thickness(8, 4);
    }
}

public static class ViewExtensions
{
    public static T With<T>(this T view, Action<T> configure)
    {
        configure(view);
        return view;
    }

    /// <summary>Makes the button navigate, with the icon shown beside its text.</summary>
    public static Button WithCommand(this Button button, Func<Task> navigate, string icon)
    {
        button.ImageSource = icon;
        // The handler awaits navigate(), so a navigation that fails surfaces inside the command's
        // own task.
        button.Command = new Command(async () => await navigate());
        return button;
    }
}
