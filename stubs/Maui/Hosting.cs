// Stand-in for MAUI's app host (Microsoft.Maui.Hosting, Microsoft.Maui.LifecycleEvents): the builder
// keeps a DI container; the console host (ConsoleHost.cs) starts the app it built.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting
{
    public interface IFontCollection
    {
        IFontCollection AddFont(string filename, string? alias = null);
    }

    public sealed class MauiAppBuilder : IFontCollection
    {
        private readonly Dictionary<string, string?> _fonts = new();

        internal MauiAppBuilder() { }

        public IServiceCollection Services { get; } = new ServiceCollection();
        internal Type? AppType { get; private set; }

        public MauiAppBuilder UseMauiApp<TApp>() where TApp : Application
        {
            AppType = typeof(TApp);
            Services.AddSingleton<TApp>();
            return this;
        }

        public MauiAppBuilder ConfigureFonts(Action<IFontCollection> configure)
        {
            configure(this);
            return this;
        }

        IFontCollection IFontCollection.AddFont(string filename, string? alias)
        {
            // The font file and its alias are only recorded and never loaded, unlike MAUI, which
            // registers the font so it can be used by its alias.
            _fonts[filename] = alias;
            return this;
        }

        public MauiAppBuilder ConfigureLifecycleEvents(Action<LifecycleEvents.ILifecycleBuilder> configure)
        {
            // The builder handed over is empty, so handlers that the callback adds are never
            // raised.
            configure(new LifecycleEvents.LifecycleBuilder());
            return this;
        }

        public MauiApp Build()
        {
            var services = Services.BuildServiceProvider();
            Application.Services = services;
            return new MauiApp(services, AppType ?? typeof(Application));
        }
    }

    public sealed class MauiApp
    {
        internal MauiApp(IServiceProvider services, Type appType)
        {
            Services = services;
            AppType = appType;
        }

        public IServiceProvider Services { get; }
        public Type AppType { get; }

        public static MauiAppBuilder CreateBuilder() => new();

        /// <summary>What the platform does at start: makes the app and asks it for its window.</summary>
        public Application Start()
        {
            var app = (Application)Services.GetRequiredService(AppType);
            app.Start();
            return app;
        }
    }
}

namespace Microsoft.Maui.LifecycleEvents
{
    public interface ILifecycleBuilder { }

    internal sealed class LifecycleBuilder : ILifecycleBuilder { }
}
