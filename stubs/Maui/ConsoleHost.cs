// Stand-in for the device's screen and touch: shows the current page as text (title, labels, fields and
// their values, buttons, list items, numbered where they can be used) and takes typed lines:
//   N          tap control N (a button, a link, a check box)     N=text   type into field N / pick in list N
//   text       tap the button with that text                      back     go back        quit   stop
// A waiting alert is shown instead of the page; its answer is the next line (OK / yes / no / the text).
// The host's thread is the app's main thread (MainLoop): what the app posts to it runs while the host waits.
using System.Collections.Concurrent;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting
{
    public sealed class ConsoleHost(TextReader input, TextWriter output)
    {
        private readonly List<View> _controls = [];

        public static void Run(MauiApp app)
        {
            MainLoop.Enter();
            new ConsoleHost(Console.In, Console.Out).Run(app.Start());
        }

        public void Run(Application app)
        {
            var running = Task.CompletedTask;
            Settle(running);
            while (true)
            {
                var dialog = DialogRequest.Pending;
                if (dialog is not null) ShowDialog(dialog); else Show(app);
                output.Write("> ");
                var line = input.ReadLine();
                if (line is null || line.Trim() == "quit") return;
                line = line.Trim();
                if (dialog is not null) { Answer(dialog, line); Settle(running); continue; }
                Settle(running = Act(line));
            }
        }

        private void ShowDialog(DialogRequest dialog)
        {
            output.WriteLine();
            output.WriteLine($"== {dialog.Title} ==");
            output.WriteLine(dialog.Message);
            output.WriteLine(dialog.Kind switch
            {
                DialogKind.Alert => $"[{dialog.Cancel}]",
                DialogKind.Confirm => $"[{dialog.Accept}] yes / [{dialog.Cancel}] no",
                _ => $"type the answer (empty = {dialog.Cancel})",
            });
        }

        private static void Answer(DialogRequest dialog, string line)
        {
            if (dialog.Kind == DialogKind.Confirm)
                dialog.Confirm(line.Equals("yes", StringComparison.OrdinalIgnoreCase) || line.Equals("y", StringComparison.OrdinalIgnoreCase)
                    || line.Equals(dialog.Accept, StringComparison.OrdinalIgnoreCase));
            else dialog.Answer(dialog.Kind == DialogKind.Prompt && line.Length == 0 ? null : line);
        }

        private void Show(Application app)
        {
            _controls.Clear();
            var page = app.Windows.FirstOrDefault()?.Page;
            if (page is Shell shell) page = shell.CurrentPage;
            output.WriteLine();
            output.WriteLine($"==== {page?.Title} ====");
            if (page is ContentPage { Content: { } content }) Render(content, 0);
        }

        private void Render(View view, int depth)
        {
            if (!view.IsVisible) return;
            var pad = new string(' ', depth * 2);
            switch (view)
            {
                case Label label when label.GestureRecognizers.Count > 0:
                    output.WriteLine($"{pad}#{Number(label)} <{label.Text}>");
                    break;
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text)) output.WriteLine(pad + label.Text);
                    break;
                case Button button:
                    output.WriteLine($"{pad}#{Number(button)} [{button.Text}]");
                    break;
                case Entry entry:
                    output.WriteLine($"{pad}#{Number(entry)} {entry.Placeholder}: {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text)}");
                    break;
                case InputView input:
                    output.WriteLine($"{pad}#{Number(input)} {input.Placeholder}: {input.Text}");
                    break;
                case CheckBox check:
                    output.WriteLine($"{pad}#{Number(check)} [{(check.IsChecked ? "x" : " ")}]");
                    break;
                case Picker picker:
                    var choices = picker.ItemsSource?.Cast<object>().Select(picker.Display) ?? [];
                    output.WriteLine($"{pad}#{Number(picker)} {picker.Title}: {picker.Display(picker.SelectedItem)} (choose: {string.Join(" | ", choices)})");
                    break;
                case WebView web:
                    output.WriteLine($"{pad}(web view showing {web.Source?.Url})");
                    break;
                case CollectionView list:
                    foreach (var item in list.CreateItemViews()) Render(item, depth + 1);
                    break;
                case ContentView { Content: { } content }:
                    Render(content, depth);
                    break;
                case Layout layout:
                    foreach (var child in layout.Children.OfType<View>().ToList()) Render(child, depth);
                    break;
            }
        }

        private int Number(View view)
        {
            _controls.Add(view);
            return _controls.Count;
        }

        private Task Act(string line)
        {
            if (line == "back") return Shell.Current?.GoToAsync("..") ?? Task.CompletedTask;
            var eq = line.IndexOf('=');
            if (eq > 0 && int.TryParse(line[..eq], out var field) && field >= 1 && field <= _controls.Count)
            {
                var text = line[(eq + 1)..];
                switch (_controls[field - 1])
                {
                    case InputView input: input.Text = text; break;
                    case Picker picker:
                        picker.SelectedItem = picker.ItemsSource?.Cast<object>().FirstOrDefault(c => string.Equals(picker.Display(c), text, StringComparison.OrdinalIgnoreCase))
                            ?? (int.TryParse(text, out var i) && picker.ItemsSource is { } items && i >= 1 && i <= items.Count ? items[i - 1] : picker.SelectedItem);
                        break;
                }
                return Task.CompletedTask;
            }

            var target = int.TryParse(line, out var n) && n >= 1 && n <= _controls.Count
                ? _controls[n - 1]
                : _controls.OfType<Button>().FirstOrDefault(b => string.Equals(b.Text, line, StringComparison.OrdinalIgnoreCase));
            switch (target)
            {
                case Button button when button.IsEnabled: return button.SendClicked();
                case CheckBox check: check.IsChecked = !check.IsChecked; break;
                case Label label:
                    foreach (var tap in label.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.SendTapped(label);
                    break;
                default: output.WriteLine("  (nothing to do for that: type a number, N=text, a button's text, back or quit)"); break;
            }
            return Task.CompletedTask;
        }

        /// <summary>Runs what the app posts until the tap's task has ended and nothing came for a while, a dialog waits, or 15 s passed.</summary>
        private static void Settle(Task task)
        {
            var until = DateTime.UtcNow.AddSeconds(15);
            var quietSince = DateTime.UtcNow;
            while (DialogRequest.Pending is null && DateTime.UtcNow < until)
            {
                if (MainLoop.Running!.RunOne(20)) quietSince = DateTime.UtcNow;
                else if (task.IsCompleted && DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(300)) break;
            }
            if (task.IsFaulted) Console.WriteLine("  !! " + task.Exception!.GetBaseException().Message);
        }
    }

    /// <summary>The host's thread as the app's main thread, like MAUI's: the app's awaits come back to it.</summary>
    internal sealed class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Work, object? State)> _queue = new();

        /// <summary>The loop of the running host; null without one (the tests), where work runs where it is.</summary>
        public static MainLoop? Running { get; private set; }

        public static void Enter()
        {
            Running = new MainLoop();
            SetSynchronizationContext(Running);
        }

        public override void Post(SendOrPostCallback d, object? state) => _queue.Add((d, state));

        /// <summary>Runs one piece of posted work, waiting for it at most timeoutMs.</summary>
        public bool RunOne(int timeoutMs)
        {
            if (!_queue.TryTake(out var item, timeoutMs)) return false;
            item.Work(item.State);
            return true;
        }
    }
}
