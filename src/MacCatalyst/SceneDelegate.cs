/*
 * On the Mac, waits until MAUI's first window holds a Shell, then hides the nav bar, locks the
 * flyout, adds the menu bar and sets titlebar and size limits. TrySet re-queues itself on the main
 * queue while that isn't ready, and the scene connects through the base class without waiting.
 */
using Foundation;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using UIKit;

namespace DeathNotice;
[Register("SceneDelegate")]
public class SceneDelegate : Microsoft.Maui.MauiUISceneDelegate {
  /// <summary>
  /// After ten deferrals TrySet stops retrying silently and none of the setup is applied.
  /// </summary>
  private const int MaxDeferrals = 10;
  private int _deferrals = 0;

  public override void WillConnect(UIScene scene, UISceneSession session, UISceneConnectionOptions connectionOptions) {
    void TrySet() {
      // Wait until MAUI has the window and its Shell ready
      if (Window is null || Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page is not Shell shell) {
        if (_deferrals < MaxDeferrals) {
          _deferrals++;
          CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(TrySet);
        }
        return;
      }

      // Set toolbar and window size limits.
      Shell.SetNavBarIsVisible(shell, false);
      DesktopShell.UseLockedFlyout(shell, "Death Notice");
      DesktopShell.AttachMenuBar(shell);
      if (scene is UIWindowScene windowScene) {
        if (windowScene.Titlebar is { } titlebar)
          titlebar.SeparatorStyle = UITitlebarSeparatorStyle.None;
        if (windowScene.SizeRestrictions is { } restrictions) {
          restrictions.MinimumSize = new CoreGraphics.CGSize(
            MacCatalystConstants.WindowDefaultWidth,
            MacCatalystConstants.WindowDefaultHeight
          );
          // Capping at the main screen's bounds keeps the window from being resized larger than
          // the screen.
          restrictions.MaximumSize = new CoreGraphics.CGSize(
            UIScreen.MainScreen.Bounds.Width,
            UIScreen.MainScreen.Bounds.Height
          );
        }
      }
    }

    // Do not do anything if we are not on Mac
    if (DesktopShell.IsMacDesktop) {
      // Queued asynchronously, so the first attempt runs only after base.WillConnect below has
      // returned.
      CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(TrySet);
    }
    base.WillConnect(scene, session, connectionOptions);
  }
}
