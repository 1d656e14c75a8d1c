using System.Windows.Input;
using DeathNotice.Converters;

namespace DeathNotice.Pages;

/// <summary>The bound views the C# pages are made of.</summary>
internal static class PageParts
{
    public static Label Text(string path, double fontSize = 15)
        => new Label { FontSize = fontSize }.With(l => l.SetBinding(Label.TextProperty, path));

    public static Label Heading(string text) => new() { Text = text, FontSize = 20, FontAttributes = FontAttributes.Bold };

    public static Entry Field(string placeholder, string path, bool password = false)
        => new Entry { Placeholder = placeholder, IsPassword = password }.With(e => e.SetBinding(Entry.TextProperty, path));

    public static Editor Notes(string placeholder, string path)
        => new Editor { Placeholder = placeholder, HeightRequest = 90 }.With(e => e.SetBinding(Editor.TextProperty, path));

    public static Button Action(string text, ICommand command) => new() { Text = text, Command = command };

    /// <summary>A button in a list item: its command gets the item.</summary>
    public static Button ItemAction(string text, ICommand command)
        => new Button { Text = text, Command = command }.With(b => b.SetBinding(Button.CommandParameterProperty, "."));

    /// <summary>
    /// Binds IsVisible to a bool path; inverse shows the view when the value is false. A source
    /// replaces the binding context, as item templates need for page-level flags.
    /// </summary>
    public static T Shown<T>(this T view, string path, bool inverse = false, object? source = null) where T : View
        => view.With(v => v.SetBinding(VisualElement.IsVisibleProperty, path, converter: inverse ? new InverseBoolConverter() : null, source: source));

    /// <summary>
    /// Every stack pads 16 on each side, so nested stacks indent further.
    /// </summary>
    public static VerticalStackLayout Stack(params View[] views)
    {
        var stack = new VerticalStackLayout { Spacing = 10, Padding = new Thickness(16) };
        foreach (var view in views) stack.Children.Add(view);
        return stack;
    }

    public static HorizontalStackLayout Row(params View[] views)
    {
        var row = new HorizontalStackLayout { Spacing = 8 };
        foreach (var view in views) row.Children.Add(view);
        return row;
    }

    /// <summary>
    /// The factory runs for each item view created, so rows never share views.
    /// </summary>
    public static CollectionView List(string path, Func<View> item)
        => new CollectionView { ItemTemplate = new DataTemplate(item) }.With(c => c.SetBinding(CollectionView.ItemsSourceProperty, path));
}
