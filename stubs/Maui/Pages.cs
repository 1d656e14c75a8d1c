// Stand-in for MAUI's pages, application, window and Shell navigation (Microsoft.Maui.Controls):
// routes registered with Routing, "..", "//route", query strings applied through [QueryProperty],
// page appearing, and alerts/prompts answered on the host screen (DialogRequest).
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Maui
{
    public interface IActivationState { }
}

namespace Microsoft.Maui.Controls
{
    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));

        public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        internal void SendAppearing() => OnAppearing();
        internal void SendDisappearing() => OnDisappearing();

        [Obsolete("Use DisplayAlertAsync instead")]
        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlertAsync(title, message, cancel);

        public Task DisplayAlertAsync(string title, string message, string cancel)
            => DialogRequest.Show(DialogKind.Alert, title, message, null, cancel);

        public async Task<bool> DisplayAlertAsync(string title, string message, string accept, string cancel)
            => await DialogRequest.Show(DialogKind.Confirm, title, message, accept, cancel) == accept;

        /// <summary>
        /// The placeholder and keyboard arguments are ignored here, while MAUI shows the
        /// placeholder and uses that keyboard in the prompt.
        /// </summary>
        public Task<string?> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string? placeholder = null, int maxLength = -1, object? keyboard = null, string initialValue = "")
            => DialogRequest.Show(DialogKind.Prompt, title, message, accept, cancel, initialValue, maxLength);
    }

    public class ContentPage : Page
    {
        private View? _content;

        public View? Content
        {
            get => _content;
            set { _content = value; Adopt(value); OnPropertyChanged(); }
        }

        internal override IEnumerable<Element> LogicalChildren => _content is null ? [] : [_content];
    }

    public enum DialogKind { Alert, Confirm, Prompt }

    /// <summary>An alert, confirm or prompt waiting on the host screen for its answer.</summary>
    public sealed class DialogRequest
    {
        private static readonly object Sync = new();
        private readonly TaskCompletionSource<string?> _answer = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public DialogKind Kind { get; private init; }
        public string Title { get; private init; } = "";
        public string Message { get; private init; } = "";
        public string? Accept { get; private init; }
        public string? Cancel { get; private init; }
        public string InitialValue { get; private init; } = "";
        public int MaxLength { get; private init; } = -1;

        public static DialogRequest? Pending { get; private set; }

        internal static Task<string?> Show(DialogKind kind, string title, string message, string? accept, string? cancel, string initial = "", int maxLength = -1)
        {
            var request = new DialogRequest { Kind = kind, Title = title, Message = message, Accept = accept, Cancel = cancel, InitialValue = initial, MaxLength = maxLength };
            lock (Sync)
            {
                Pending = request;
                Monitor.PulseAll(Sync);
            }
            return request._answer.Task;
        }

        /// <summary>Alert: any answer. Confirm: true = accept. Prompt: the text, or null for cancel.</summary>
        public void Answer(string? text)
        {
            lock (Sync)
            {
                if (Pending == this) Pending = null;
            }
            _answer.TrySetResult(Kind == DialogKind.Prompt ? text : text ?? Cancel);
        }

        public void Confirm(bool accept) => Answer(accept ? Accept : Cancel);

        /// <summary>Waits until a dialog is shown (or the time runs out).</summary>
        public static DialogRequest? Wait(TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            lock (Sync)
            {
                while (Pending is null && DateTime.UtcNow < until)
                    Monitor.Wait(Sync, until - DateTime.UtcNow);
                return Pending;
            }
        }
    }

    public class Application : Element
    {
        private readonly List<Window> _windows = [];

        public Application() => Current = this;

        public static Application? Current { get; private set; }
        public IReadOnlyList<Window> Windows => _windows;

        /// <summary>The container MauiAppBuilder built; pages named by type are made from it.</summary>
        internal static IServiceProvider? Services { get; set; }

        /// <summary>
        /// In this stub the base method always throws and has no MainPage fallback, so every app
        /// has to override it to give a window.
        /// </summary>
        protected virtual Window CreateWindow(IActivationState? activationState) => throw new NotImplementedException();

        public void OpenWindow(Window window) => _windows.Add(window);

        /// <summary>What the host does at start: asks the app for its window.</summary>
        public Window Start()
        {
            var window = CreateWindow(null);
            _windows.Clear();
            _windows.Add(window);
            window.Page?.CurrentPageAppearing();
            return window;
        }

        internal static object Create(Type type)
            => Services is null ? Activator.CreateInstance(type)! : ActivatorUtilities.GetServiceOrCreateInstance(Services, type);
    }

    public class Window : Element
    {
        public Window() { }
        public Window(Page page) => Page = page;

        private Page? _page;

        /// <summary>A page set on an open window appears at once.</summary>
        public Page? Page
        {
            get => _page;
            set
            {
                _page = value;
                if (Application.Current?.Windows.Contains(this) == true) value?.CurrentPageAppearing();
            }
        }

        public string? Title { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double MinimumWidth { get; set; }
        public double MinimumHeight { get; set; }
#pragma warning disable CS0067 // raised by a real window only
        public event EventHandler? Activated;
        public event EventHandler? SizeChanged;
#pragma warning restore CS0067
    }

    internal static class PageExtensions
    {
        public static void CurrentPageAppearing(this Page page)
            => (page is Shell shell ? shell.CurrentPage : page)?.SendAppearing();
    }

    public class BaseShellItem : Element
    {
        public string? Route { get; set; }
        public string? Title { get; set; }
    }

    public class ShellContent : BaseShellItem
    {
        private Page? _page;

        public object? Content { get; set; }
        public DataTemplate? ContentTemplate { get; set; }

        internal Page GetOrCreatePage()
            => _page ??= Content as Page ?? (Page)(ContentTemplate?.CreateContent() ?? new ContentPage());
    }

    public class ShellItem : BaseShellItem
    {
        internal ShellContent? Content { get; init; }

        public static implicit operator ShellItem(ShellContent content)
            => new() { Content = content, Route = content.Route, Title = content.Title };
    }

    public static class Routing
    {
        private static readonly Dictionary<string, Type> Routes = new(StringComparer.Ordinal);

        public static void RegisterRoute(string route, Type type) => Routes[route] = type;
        internal static Type? Find(string route) => Routes.GetValueOrDefault(route);
    }

    public sealed class ShellNavigationState(string location)
    {
        public string Location { get; } = location;
        public static implicit operator ShellNavigationState(string location) => new(location);
    }

    public class Shell : Page
    {
        private readonly List<Page> _stack = [];
        private ShellItem? _current;

        public static Shell? Current => Application.Current?.Windows.FirstOrDefault()?.Page as Shell;

        public IList<ShellItem> Items { get; } = new List<ShellItem>();
        public FlyoutBehavior FlyoutBehavior { get; set; }
        public object? FlyoutHeader { get; set; }

        public ShellItem? CurrentItem
        {
            get => _current ?? Items.FirstOrDefault();
            set
            {
                if (value is not null && !Items.Contains(value))
                {
                    var same = Items.FirstOrDefault(i => i.Route == value.Route);
                    if (same is not null) Items[Items.IndexOf(same)] = value;
                    else Items.Add(value);
                }
                _current = value;
                _stack.Clear();
                CurrentPage?.SendAppearing();
            }
        }

        public Page? CurrentPage => _stack.Count > 0 ? _stack[^1] : CurrentItem?.Content?.GetOrCreatePage();

        public IReadOnlyList<Page> NavigationStack => _stack;

        public async Task GoToAsync(ShellNavigationState state)
        {
            var location = state.Location;
            var query = "";
            var q = location.IndexOf('?');
            if (q >= 0)
            {
                query = location[(q + 1)..];
                location = location[..q];
            }

            Page? target;
            if (location == "..")
            {
                if (_stack.Count > 0) _stack.RemoveAt(_stack.Count - 1);
                target = CurrentPage;
            }
            else if (location.StartsWith("//", StringComparison.Ordinal))
            {
                var route = location[2..];
                var item = Items.FirstOrDefault(i => i.Route == route)
                    ?? throw new ArgumentException($"unable to figure out route for: {location}");
                _current = item;
                _stack.Clear();
                target = CurrentPage;
            }
            else
            {
                // Anything other than "..", "?" queries or "//route" is looked up as one whole
                // registered route, so multi-segment or relative paths such as "../details" fail
                // here, while MAUI resolves them segment by segment.
                var type = Routing.Find(location) ?? throw new ArgumentException($"unable to figure out route for: {location}");
                target = (Page)Application.Create(type);
                _stack.Add(target);
            }

            if (target is null) return;
            ApplyQuery(target, query);
            // Only the page being shown gets OnAppearing; the page being left is never sent
            // OnDisappearing, which MAUI does.
            target.SendAppearing();
            await Task.Yield();
        }

        /// <summary>
        /// Values are applied only through [QueryProperty] on the page and its BindingContext; MAUI
        /// also hands the query to objects that implement IQueryAttributable, which this stub
        /// skips.
        /// </summary>
        private static void ApplyQuery(Page page, string query)
        {
            if (query.Length == 0) return;
            var values = query.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p.Length > 1 ? p[1] : ""));
            foreach (var target in new object?[] { page, page.BindingContext }.OfType<object>())
                foreach (var attribute in target.GetType().GetCustomAttributes<QueryPropertyAttribute>())
                    if (values.TryGetValue(attribute.QueryId, out var value) && target.GetType().GetProperty(attribute.Name) is { } prop)
                        prop.SetValue(target, Coerce(value, prop.PropertyType));
        }
    }
}
