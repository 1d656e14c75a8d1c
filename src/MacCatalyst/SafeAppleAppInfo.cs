/*
 * Replaces MAUI's current AppInfo with a wrapper that forwards every member to the instance it
 * replaced, except that a failing PackageName read falls back to the main bundle identifier.
 * Install must run before the MAUI app is built, which is why MauiProgram calls it first.
 */
using Microsoft.Maui.ApplicationModel;

namespace DeathNotice;

/// <summary>
/// Wraps MAUI's AppInfo for Apple platforms and falls back to NSBundle when
/// the package name cannot be read.
/// </summary>
internal sealed class SafeAppleAppInfo : IAppInfo
  {
  readonly IAppInfo _inner;

  SafeAppleAppInfo(IAppInfo inner) => _inner = inner;

  public static void Install()
  {
    // Skips wrapping when the current instance is already this wrapper, so repeated Install calls
    // never nest wrappers.
    if(Microsoft.Maui.ApplicationModel.AppInfo.Current
          is not SafeAppleAppInfo)
      {
      var native = Microsoft.Maui.ApplicationModel.AppInfo.Current;
      Microsoft.Maui.ApplicationModel.AppInfo.SetCurrent(
          new SafeAppleAppInfo(native));
      }
    }

  // ── IAppInfo ─────────────────────────────────────────────────────────────

  public string PackageName
    {
    get
      {
      // Any exception from the inner read is swallowed; the bundle identifier is returned instead,
      // or "DeathNotice" when that is null.
      try
        { return _inner.PackageName; }
      catch
        {
        // Fallback: read from NSBundle directly
        return Foundation.NSBundle.MainBundle.BundleIdentifier
               ?? "DeathNotice";
        }
      }
    }

  public string Name         => _inner.Name;
  public string VersionString   => _inner.VersionString;
  public string BuildString     => _inner.BuildString;
  public System.Version Version => _inner.Version;
  public Microsoft.Maui.ApplicationModel.AppPackagingModel PackagingModel
                                => _inner.PackagingModel;
  public Microsoft.Maui.ApplicationModel.LayoutDirection RequestedLayoutDirection
                                => _inner.RequestedLayoutDirection;
  public void ShowSettingsUI()  => _inner.ShowSettingsUI();

  public Microsoft.Maui.ApplicationModel.AppTheme RequestedTheme
    {
    get => _inner.RequestedTheme;
    }
  }
