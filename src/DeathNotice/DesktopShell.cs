using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace DeathNotice;

/// <summary>
/// DesktopShell container
///
/// Covers platform detection and cross-platform helpers.
/// Mac-specific integration lives in MacDesktopShell.
/// </summary>
public static partial class DesktopShell
{
	/// <summary>
	/// True only on a real Mac window (not iOS/Android, not headless CI build).
	/// Always false on Windows/Linux — use IsDesktop for those.
	/// </summary>
	public static bool IsMacDesktop { get; } = MacDesktopShell.IsMacDesktop;

	/// <summary>
	/// True on any non-mobile desktop platform (Mac, Windows, Linux).
	/// Safe to call anywhere — uses only MAUI cross-platform device info.
	/// </summary>
	public static bool IsDesktop
		=> Microsoft.Maui.Devices.DeviceInfo.Current.Idiom
			== Microsoft.Maui.Devices.DeviceIdiom.Desktop;

	// ── Flyout state (cross-platform) ─────────────────────────────────────────

	/// <summary>
	/// Locks the flyout open on desktop, hiding the hamburger.
	/// On mobile the flyout is disabled.
	/// Call from CreateWindow or OnMenuPageLoaded.
	/// </summary>
	public static void UseLockedFlyout(Shell shell, string displayName)
	{
		if (shell is null) return;

		shell.FlyoutBehavior = IsDesktop
			? FlyoutBehavior.Locked
			: FlyoutBehavior.Disabled;

		if (!string.IsNullOrWhiteSpace(displayName))
			shell.FlyoutHeader = new Label
			{
				Text = displayName,
				FontAttributes = FontAttributes.Bold,
				Margin = new Thickness(16, 12)
			};
	}

	/// <summary>
	/// Sets the window title on Mac.
	/// No-op on non-Mac platforms.
	/// </summary>
	public static void SetDisplayName(string displayName)
	{
#if MACCATALYST
		try
		{
			var window = Microsoft.Maui.Controls.Application.Current?.Windows?.FirstOrDefault();
			if (window is not null)
				window.Title = displayName;
		}
		catch { /* never crash the app for a title update */ }
#endif
	}

	/// <summary>
	/// Attaches the Mac menu bar to a page. No-op off the Mac.
	/// </summary>
	public static void AttachMenuBar(Page page)
	{
		if (page is null || !IsMacDesktop) return;

		MacDesktopShell.AttachMenuBar(page);
	}

	// ── In-page nav bar fallback (Windows / Linux) ────────────────────────────

	/// <summary>
	/// Attaches an in-page return bar to any page on Windows or Linux.
	/// No-op on Mac and on mobile (platform back gesture + Shell tabs cover navigation).
	///
	/// Call from the page constructor:
	///   DesktopShell.AttachInPageNav(this);
	/// </summary>
	public static void AttachInPageNav(Page page)
	{
		if (page is null || DeviceInfo.Idiom != DeviceIdiom.Desktop || OperatingSystem.IsMacCatalyst())
			return;

		MacDesktopShell.AttachInPageNav(page);
	}
}
