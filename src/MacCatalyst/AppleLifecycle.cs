/*
 * Registers a handler on the iOS lifecycle hooks, which MAUI also uses on Mac Catalyst, that
 * writes each connecting scene's session identifier to the debug output.
 */
using Microsoft.Maui.LifecycleEvents;

namespace DeathNotice;

public static class AppleLifecycle
{
    /// <summary>Notes each connected window scene (Apple heads only).</summary>
    public static ILifecycleBuilder AddAppleSceneCallbacks(this ILifecycleBuilder events)
        => events.AddiOS(ios => ios.SceneWillConnect((scene, session, options) =>
            System.Diagnostics.Debug.WriteLine($"Scene connected: {session.PersistentIdentifier}")));
}
