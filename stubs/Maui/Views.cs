// Stand-in for MAUI's views and layouts (Microsoft.Maui.Controls): only what the app's pages and
// controls call. They keep their state and tree; the console host (ConsoleHost.cs) shows them as text.
using System.Collections;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniform) => new(uniform);
    }
}

namespace Microsoft.Maui.Controls
{
    public enum FontAttributes { None, Bold, Italic }
    public enum TextDecorations { None, Underline, Strikethrough }
    public enum FlyoutBehavior { Disabled, Flyout, Locked }
    public enum XamlCompilationOptions { Skip, Compile }
    public enum GridUnitType { Absolute, Star, Auto }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class XamlCompilationAttribute(XamlCompilationOptions options) : Attribute
    {
        public XamlCompilationOptions XamlCompilationOptions { get; } = options;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class QueryPropertyAttribute(string name, string queryId) : Attribute
    {
        public string Name { get; } = name;
        public string QueryId { get; } = queryId;
    }

    public readonly record struct LayoutOptions(int Alignment)
    {
        public static LayoutOptions Fill => new(3);
    }

    public readonly record struct GridLength(double Value, GridUnitType GridUnitType)
    {
        public static GridLength Auto => new(1, GridUnitType.Auto);
        public static GridLength Star => new(1, GridUnitType.Star);
    }

    public sealed class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public class ImageSource
    {
        public string? File { get; init; }
        /// <summary>
        /// Every string becomes a file source in this stub. MAUI's conversion turns an absolute URI
        /// that is not a file URI into a URI image source instead, so a web address given as an
        /// icon stays a file name here.
        /// </summary>
        public static implicit operator ImageSource(string file) => new() { File = file };
    }

    public class UrlWebViewSource
    {
        public string? Url { get; set; }
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(UrlWebViewSource), typeof(WebView));

        public UrlWebViewSource? Source { get => (UrlWebViewSource?)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public sealed class Command : ICommand
    {
        private readonly Func<object?, Task> _execute;

        public Command(Action execute) => _execute = _ => { execute(); return Task.CompletedTask; };
        public Command(Action<object?> execute) => _execute = p => { execute(p); return Task.CompletedTask; };
        public Command(Func<Task> execute) => _execute = _ => execute();

        /// <summary>
        /// CanExecute is always true and CanExecuteChanged keeps no handlers in this stub. MAUI's
        /// Command can take a canExecute function and raises CanExecuteChanged through
        /// ChangeCanExecute, which also disables a bound button.
        /// </summary>
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => _ = _execute(parameter);
        public Task ExecuteAsync(object? parameter) => _execute(parameter);
    }

    public sealed class DataTemplate
    {
        private readonly Func<object> _create;

        public DataTemplate(Func<object> loadTemplate) => _create = loadTemplate;
        public DataTemplate(Type type) => _create = () => Application.Create(type);

        public object CreateContent() => _create();
    }

    public class GestureRecognizer : Element { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<EventArgs>? Tapped;
        public ICommand? Command { get; set; }
        public object? CommandParameter { get; set; }

        public void SendTapped(View sender)
        {
            // Handlers get EventArgs.Empty in this stub, whereas MAUI passes a TappedEventArgs
            // carrying the CommandParameter.
            Tapped?.Invoke(sender, EventArgs.Empty);
            Command?.Execute(CommandParameter);
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement));
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);

        public Color? BackgroundColor { get => (Color?)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty)!; set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty)!; set => SetValue(IsEnabledProperty, value); }
        public double HeightRequest { get; set; } = -1;
        public FlowDirection FlowDirection { get; set; }
    }

    public enum FlowDirection { MatchParent, LeftToRight, RightToLeft }

    public class View : VisualElement, IView
    {
        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public IList<GestureRecognizer> GestureRecognizers { get; } = new List<GestureRecognizer>();
    }

    public abstract class Layout : View
    {
        protected Layout() => Children = new ElementCollection(this);

        public IList<IView> Children { get; }
        public Thickness Padding { get; set; }
        internal override IEnumerable<Element> LogicalChildren => Children.OfType<Element>();
    }

    public abstract class StackBase : Layout
    {
        public double Spacing { get; set; }
    }

    public class VerticalStackLayout : StackBase { }

    public class HorizontalStackLayout : StackBase { }

    public class Grid : Layout
    {
        /// <summary>
        /// Row and Column are private here and the stub has no GetRow or GetColumn. In MAUI these
        /// attached properties are public and readable, so values set through SetRow and SetColumn
        /// only sit on the view in this stub.
        /// </summary>
        private static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int), typeof(Grid));
        private static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int), typeof(Grid));

        public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public static void SetRow(BindableObject view, int row) => view.SetValue(RowProperty, row);
        public static void SetColumn(BindableObject view, int column) => view.SetValue(ColumnProperty, column);
    }

    public class ContentView : View
    {
        private View? _content;

        public View? Content
        {
            get => _content;
            set { _content = value; Adopt(value); OnPropertyChanged(); }
        }

        public Thickness Padding { get; set; }
        internal override IEnumerable<Element> LogicalChildren => _content is null ? [] : [_content];
    }

    public class ScrollView : ContentView { }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));

        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Color? TextColor { get; set; }
        public TextDecorations TextDecorations { get; set; }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button));

        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource? ImageSource { get; set; }
        public Color? TextColor { get; set; }
        public Color? BorderColor { get; set; }
        public int CornerRadius { get; set; }
        public event EventHandler? Clicked;

        /// <summary>What a tap does: Clicked, then the command. Returns the command's task where it has one.</summary>
        public Task SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command is not { } command || !command.CanExecute(CommandParameter)) return Task.CompletedTask;
            if (command.GetType().GetMethod("ExecuteAsync", [typeof(object)]) is { } run)
                return (Task)run.Invoke(command, [CommandParameter])!;
            command.Execute(CommandParameter);
            return Task.CompletedTask;
        }
    }

    public abstract class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay);

        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string? Placeholder { get; set; }
    }

    public class Entry : InputView
    {
        public bool IsPassword { get; set; }
    }

    public class Editor : InputView { }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty)!; set => SetValue(IsCheckedProperty, value); }
    }

    public class Picker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay);

        public string? Title { get; set; }
        /// <summary>
        /// Display follows only a single property name from this binding's path in this stub. MAUI
        /// evaluates the binding itself, so a dotted path that MAUI resolves shows as null here.
        /// </summary>
        public Binding? ItemDisplayBinding { get; set; }
        public IList? ItemsSource { get => (IList?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object? SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        /// <summary>How an item reads in the list: its ItemDisplayBinding's property, else its text.</summary>
        public string? Display(object? item)
            => ItemDisplayBinding is { } b && b.Path != "." ? item?.GetType().GetProperty(b.Path)?.GetValue(item)?.ToString() : item?.ToString();
    }

    public class CollectionView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CollectionView));

        public IEnumerable? ItemsSource { get => (IEnumerable?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate? ItemTemplate { get; set; }

        /// <summary>One view an item, made from ItemTemplate with the item as its BindingContext.</summary>
        public IEnumerable<View> CreateItemViews()
        {
            foreach (var item in ItemsSource?.Cast<object>().ToList() ?? [])
            {
                var view = ItemTemplate?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                Adopt(view);
                view.BindingContext = item;
                yield return view;
            }
        }
    }

    public sealed class ToolbarItem : Element
    {
        public string? Text { get; set; }
        public ICommand? Command { get; set; }
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    public sealed class RoundRectangle
    {
        public double CornerRadius { get; set; }
    }
}
