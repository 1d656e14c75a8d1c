// Stand-in for the device side of MAUI Essentials (the served package only throws on plain net10.0).
// FileSystem: AppDataDirectory is DEATHNOTICE_DATA_DIR, else a folder under the user's local application
// data; OpenAppPackageFileAsync reads the raw assets copied to the output (Raw/). Preferences and
// SecureStorage are kept in files under AppDataDirectory. Clipboard is in memory. Launcher and PhoneDialer
// report what they would open or dial on the host screen (HostScreen.Reports).
using System.Collections.Concurrent;
using System.Text.Json;

namespace Microsoft.Maui.Storage
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("DEATHNOTICE_DATA_DIR");
                if (string.IsNullOrWhiteSpace(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DeathNotice");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static Task<Stream> OpenAppPackageFileAsync(string filename)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Raw", filename);
            if (!File.Exists(path)) throw new FileNotFoundException("No such raw asset.", filename);
            return Task.FromResult<Stream>(File.OpenRead(path));
        }
    }

    /// <summary>A small string store in a JSON file under AppDataDirectory.</summary>
    internal sealed class FileStore(string fileName)
    {
        private readonly object _sync = new();

        private string PathName => Path.Combine(FileSystem.AppDataDirectory, fileName);

        private Dictionary<string, string> Load()
            => File.Exists(PathName) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PathName)) ?? [] : [];

        public string? Get(string key) { lock (_sync) return Load().GetValueOrDefault(key); }

        public void Set(string key, string? value)
        {
            lock (_sync)
            {
                var all = Load();
                if (value is null) all.Remove(key); else all[key] = value;
                File.WriteAllText(PathName, JsonSerializer.Serialize(all));
            }
        }
    }

    public static class Preferences
    {
        private static readonly FileStore Store = new("preferences.json");

        public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;
        public static void Set(string key, string value) => Store.Set(key, value);
    }

    public sealed class SecureStorage
    {
        /// <summary>
        /// Values go into a plain JSON file, unlike MAUI's SecureStorage, which keeps them
        /// encrypted in the platform's secure store.
        /// </summary>
        private readonly FileStore _store = new("secure-storage.json");

        public static SecureStorage Default { get; } = new();

        public Task<string?> GetAsync(string key) => Task.FromResult(_store.Get(key));
        public Task SetAsync(string key, string value) { _store.Set(key, value); return Task.CompletedTask; }
        public bool Remove(string key) { var had = _store.Get(key) is not null; _store.Set(key, null); return had; }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    /// <summary>What the device would have shown or done outside the app, as lines on the host screen.</summary>
    public static class HostScreen
    {
        public static ConcurrentQueue<string> Reports { get; } = new();

        public static void Report(string line)
        {
            Reports.Enqueue(line);
            Console.WriteLine("  >> " + line);
        }
    }

    public interface ILauncher
    {
        Task<bool> OpenAsync(Uri uri);
        Task<bool> OpenAsync(string uri);
    }

    public static class Launcher
    {
        public static ILauncher Default { get; } = new ReportingLauncher();
        public static Task<bool> OpenAsync(Uri uri) => Default.OpenAsync(uri);

        private sealed class ReportingLauncher : ILauncher
        {
            public Task<bool> OpenAsync(Uri uri) { HostScreen.Report("would open " + uri); return Task.FromResult(true); }
            public Task<bool> OpenAsync(string uri) => OpenAsync(new Uri(uri));
        }
    }

    /// <summary>Posts to the console host's main loop while it runs; without a host the work runs where it is.</summary>
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            // While a loop runs, the action is always posted, even when the call comes from the
            // loop's own thread; MAUI runs it at once if the caller is already on the main thread.
            if (Hosting.MainLoop.Running is { } loop) loop.Post(_ => action(), null); else action();
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> work) => InvokeOnMainThreadAsync(async () => { await work(); return true; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> work)
        {
            if (Hosting.MainLoop.Running is not { } loop) return work();
            var done = new TaskCompletionSource<Task<T>>();
            loop.Post(_ => done.SetResult(work()), null);
            return done.Task.Unwrap();
        }
    }
}

namespace Microsoft.Maui.ApplicationModel.Communication
{
    public interface IPhoneDialer
    {
        bool IsSupported { get; }
        void Open(string number);
    }

    public static class PhoneDialer
    {
        public static IPhoneDialer Default { get; } = new ReportingDialer();

        private sealed class ReportingDialer : IPhoneDialer
        {
            /// <summary>
            /// This is true on every host here, while MAUI reports whether the device can actually
            /// place calls.
            /// </summary>
            public bool IsSupported => true;
            public void Open(string number) => ApplicationModel.HostScreen.Report("would dial " + number);
        }
    }
}

namespace Microsoft.Maui.ApplicationModel.DataTransfer
{
    public interface IClipboard
    {
        Task<string?> GetTextAsync();
        Task SetTextAsync(string? text);
    }

    public static class Clipboard
    {
        public static IClipboard Default { get; } = new MemoryClipboard();
        public static Task SetTextAsync(string? text) => Default.SetTextAsync(text);

        private sealed class MemoryClipboard : IClipboard
        {
            private string? _text;

            public Task<string?> GetTextAsync() => Task.FromResult(_text);
            public Task SetTextAsync(string? text) { _text = text; return Task.CompletedTask; }
        }
    }
}

namespace Microsoft.Maui.Devices
{
    public readonly record struct DeviceIdiom(string Name)
    {
        public static DeviceIdiom Desktop { get; } = new("Desktop");
    }

    public interface IDeviceInfo
    {
        DeviceIdiom Idiom { get; }
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// The idiom is fixed at Desktop, whereas MAUI detects phone, tablet, desktop and the rest
        /// from the device.
        /// </summary>
        public static IDeviceInfo Current { get; } = new Desktop();
        public static DeviceIdiom Idiom => Current.Idiom;

        private sealed class Desktop : IDeviceInfo
        {
            public DeviceIdiom Idiom => DeviceIdiom.Desktop;
        }
    }
}
