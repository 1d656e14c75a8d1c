/*
 * Builds the home dashboard: a navigation strip above a progress view that shows the greeting,
 * progress, the next step and shortcuts to other sections, all bound to a HomeViewModel. The
 * progress view comes from a static builder that sets its own binding context, so it can be placed
 * outside this page. The view model is refreshed each time the page appears.
 */
namespace DeathNotice.Pages;

using DeathNotice.Components;
using DeathNotice.Controls;
using DeathNotice.ViewModels;
using DeathNotice.Services;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;

public class HomePage : ContentPage
{
    public HomePage()
    {
        InitializeComponent();
        UserProfileService.Subscribe(this);
    }

    public HomePage(HomeViewModel viewModel) : this()
    {
        BindingContext = viewModel;
        // The title is a fixed string here, not a localized resource as on the list pages.
        Title = "Home";
        DesktopShell.AttachInPageNav(this);
        Content = new VerticalStackLayout { Children = { new MainNavStrip(), BuildContent(viewModel) } };
    }

    /// <summary>The progress view, shared with the main tab's Check pane.</summary>
    public static View BuildContent(HomeViewModel vm) => new ScrollView
    {
        BindingContext = vm,
        Content = PageParts.Stack(
            PageParts.Text(nameof(vm.Greeting), 22),
            PageParts.Text(nameof(vm.WelcomeTitle), 18),
            PageParts.Text(nameof(vm.WelcomeMessage)),
            PageParts.Text(nameof(vm.ProgressText)),
            PageParts.Text(nameof(vm.NextStepTitle), 17),
            new StepBodyView().With(b => b.SetBinding(StepBodyView.BodyProperty, nameof(vm.NextStepBody))),
            PageParts.Row(
                new CheckBox().With(c => c.SetBinding(CheckBox.IsCheckedProperty, nameof(vm.NextStepChecked))),
                new Label { Text = "Done" }).Shown(nameof(vm.HasNextStep)),
            PageParts.Row(
                PageParts.Action("Steps", vm.OpenStepsCommand),
                PageParts.Action("Accounts", vm.OpenAccountsCommand),
                PageParts.Action("Documents", vm.OpenDocumentsCommand),
                PageParts.Action("Contacts", vm.OpenContactsCommand)),
            PageParts.Text(nameof(vm.VersionText), 12))
    };

    protected override void OnAppearing()
    {
        // The refresh is started with Execute rather than awaited, so this override stays
        // synchronous.
        base.OnAppearing();
        ((HomeViewModel)BindingContext).RefreshCommand.Execute(null);
    }
    
    private void InitializeComponent()
    {
        SetDynamicResource(BackgroundColorProperty, "ColorDefaultCell");
    }
}
