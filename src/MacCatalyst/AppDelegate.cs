/*
 * Registers the Mac Catalyst application delegate, which builds the app through
 * MauiProgram.CreateMauiApp.
 */
using Foundation;
using UIKit;

namespace DeathNotice;

[Register("AppDelegate")]
public class AppDelegate : Microsoft.Maui.MauiUIApplicationDelegate {
  protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
