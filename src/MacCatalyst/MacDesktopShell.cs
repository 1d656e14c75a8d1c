#if MACCATALYST
using UIKit;
#endif
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace DeathNotice;

public static class MacDesktopShell
{
	public static bool IsMacDesktop { get; } = CheckIsMacDesktop();

	#if !MACCATALYST
	 private static bool CheckIsMacDesktop() => false;
	#else
	 private static bool CheckIsMacDesktop() =>
		Microsoft.Maui.Controls.Application.Current is not null;
	#endif

	/// <summary>
	/// Locks the flyout open on Mac, hiding the hamburger.
	/// Call from the MenuPage Loaded event handler, or immediately
	/// after constructing a Shell that should always show the flyout.
	/// </summary>
	public static void UseLockedFlyout(Shell shell)
	{
		if (shell is null) return;
		shell.FlyoutBehavior = FlyoutBehavior.Locked;
		shell.FlyoutHeader = new Label
		{
			Text = "Death Notices",
			FontAttributes = FontAttributes.Bold,
			Margin = new Thickness(16, 12)
		};
	}

	/// <summary>Adds a "Main Menu" toolbar item that returns to the menu page.</summary>
	public static void AttachMenuBar(Page page)
	{
		if (page is null) return;

		Func<Task> navigate = async () => await Shell.Current.GoToAsync("//menu");
		page.ToolbarItems.Add(new ToolbarItem
		{
			Text = "Main Menu",
			Command = new Command(async () => await navigate())
		});
	}

	public static void AttachInPageNav(Page page)
	{
		async Task navigate() => await Shell.Current.GoToAsync("//menu");
		bool wrapping = false;
		page.PropertyChanged += (_, e) =>
		{
			// Wait for the page content to be set
			if (wrapping || e.PropertyName != nameof(ContentPage.Content) || page is not ContentPage contentPage || contentPage.Content is not View content)
				return;

			// Wrap the existing content in a Grid with a nav bar at the top
			wrapping = true;
			Grid.SetRow(content, 1);
			contentPage.Content = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Star },
				},
				Children =
				{
					new HorizontalStackLayout { 
						Children =
						{
							new Button { Text = "Main Menu" }.WithCommand(navigate, MacCatalystConstants.Home)
									.With(x => MacCatalystConstants.PositionButton(x, 1, 0)),
							new Button { Text = "Officers" }.WithCommand(navigate, MacCatalystConstants.InfoOutline)
									.With(x => MacCatalystConstants.PositionButton(x, 1, 1)),
							new Button { Text = "Analytics" }.WithCommand(navigate, MacCatalystConstants.Analytics)
								.With(x => MacCatalystConstants.PositionButton(x, 1, 2)),
							new Button { Text = "Archive" }.WithCommand(navigate, MacCatalystConstants.Archive)
								.With(x => MacCatalystConstants.PositionButton(x, 2, 1)),
							new Button { Text = "Settings" }.WithCommand(() => Pages.MainPage.TryNavShellAsync(Pages.MainPage.GoMainNavStripSettingsAsync), MacCatalystConstants.Settings)
								.With(x => MacCatalystConstants.PositionButton(x, 2, 2)),
						}
					}.With(x=>MacCatalystConstants_Icons.SetRootNavigationButtons(x.Children))
					 .With(x=>MacCatalystConstants_Icons.SetupTitleControls(x)),
					content
				}
			};
			wrapping = false;
		};
	}

	private static void AddTitleButton(HorizontalStackLayout row, string text, Func<Task> navigate)
	{
	}
}
