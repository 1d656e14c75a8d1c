/*
 * Builds a tinted strip holding one row of three buttons labelled "Шаги", "Проверка" and
 * "Настройки". Each button first records which pane the main page should show, then navigates
 * through MainPage. ApplyCurrentHighlight, called once on construction and public for later calls,
 * recolors the buttons to match the current Shell tab and pane.
 */
using DeathNotice.Pages;
using DeathNotice.ViewModels;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace DeathNotice.Controls;

public sealed class MainNavStrip : ContentView
{
    public MainNavStrip()
    {
        var root = new VerticalStackLayout
        {
            Padding = new Thickness(2, 6, 2, 8),
            Spacing = 0,
        };
        Content = root;
        BackgroundColor = Color.FromArgb("#D4DCE6");
        var row = new HorizontalStackLayout
        {
            HorizontalOptions = LayoutOptions.Fill,
            Spacing = 6,
            Padding = new Thickness(4, 4),
        };
        AddButton(row, "Шаги", "shipping", "steps", MainPage.GoMainNavStripStepsAsync);
        AddButton(row, "Проверка", "receipt", "check", MainPage.GoMainNavStripCheckAsync);
        AddButton(row, "Настройки", "settings", "settings", MainPage.GoMainNavStripSettingsAsync);
        root.Children.Add(row);
        ApplyCurrentHighlight();
    }

    private void AddButton(HorizontalStackLayout row, string text, string icon, string iconOn,
        Func<Task> navigate)
    {
        var btn = new Button
        {
            Text = text,
            ImageSource = icon,
            HorizontalOptions = LayoutOptions.Fill,
            BackgroundColor = Colors.White,
            TextColor = Color.FromArgb("#0B5ED7"),
            BorderColor = Color.FromArgb("#CBD6ED"),
            CornerRadius = 6,
        };
        btn.Command = new Command(async () =>
        {
            // The pending pane is set before navigating so the destination can read it. The
            // settings label takes its index from the settings view model; the other labels take
            // it from whether the guide tab is the current Shell item.
            MainPage.SetPendingPane(MainPageViewModel.IsSettingsNavText(text)
                ? MessagesPageViewModel.GuidePaneIndexForViewModel(MainPage.SettingsViewModel)
                : MessagesPageViewModel.GuidePaneIndexForTab(
                    Shell.Current?.CurrentItem == MainPage.GuideTab));
            await MainPage.TryNavShellAsync(navigate);
        });
        row.Children.Add(btn);
    }

    public void ApplyCurrentHighlight()
    {
        string? child = null;
        // child stays null on any other tab, or when the guide pane is neither view model, so
        // every button then gets the secondary color.
        if (Shell.Current?.CurrentItem == MainPage.GuideTab)
        {
            var current = MainPage.GetCurrentPaneViewModel();
            if (current is StepsViewModel) child = "steps";
            if (current is CheckViewModel) child = "check";
        }
        else if (Shell.Current?.CurrentItem == MainPage.SettingsTab)
            child = "settings";
        var primary = Color.FromArgb("#0B5ED7");
        var secondary = Color.FromArgb("#334155");
        // Walks only Layout children of the root, which is the button row built in the
        // constructor.
        if (Content is Layout root)
            foreach (var row in root.Children.OfType<Layout>())
                foreach (var btn in row.Children.OfType<Button>())
                {
                    // Buttons are matched by their text, so these labels must stay identical to
                    // the ones passed to AddButton or highlighting stops working.
                    var isCurrent = (child == "steps" && btn.Text == "Шаги") ||
                        (child == "check" && btn.Text == "Проверка") ||
                        (child == "settings" && btn.Text == "Настройки");
                    btn.TextColor = isCurrent ? primary : secondary;
                }
    }
}
