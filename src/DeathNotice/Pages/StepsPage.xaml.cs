/*
 * Shows an editable list of guide steps with per-row actions, optionally adding the in-page
 * navigation bar. The list reads the main page's shared messages view model's steps when it
 * exists, otherwise its own view model's, and reloads on every appearance.
 */
using DeathNotice.Controls;
using DeathNotice.Models;
using DeathNotice.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace DeathNotice.Pages;

public partial class StepsPage : ContentPage
{
    public StepsPage() : this(inPageNav: true)
    {
    }

    /// <summary>The GuideView page brings its in-page bar; the main page's Steps pane has the main page's.</summary>
    internal StepsPage(bool inPageNav)
    {
        if (inPageNav)
            DesktopShell.AttachInPageNav(this);
        InitializeComponent();
        var viewModel = App.Services.GetRequiredService<StepsViewModel>();
        BindingContext = viewModel;
        // When MainPage.MessagesViewModel is null, the page's own Steps collection is shown
        // instead.
        StepsList.ItemsSource = MainPage.MessagesViewModel?.Steps ?? viewModel.Steps;
        // Each row binds an Entry to the step's Title; the actions use the page view model's
        // commands and show only while its CanEdit holds.
        StepsList.ItemTemplate = new DataTemplate(() => PageParts.Row(
            new Entry { Placeholder = "Step" }.With(e => e.SetBinding(Entry.TextProperty, nameof(GuideStep.Title))),
            PageParts.Row(
                PageParts.ItemAction("Save title", viewModel.PersistCommand),
                PageParts.ItemAction("Edit", viewModel.EditCommand),
                PageParts.ItemAction("Delete", viewModel.DeleteCommand)).Shown(nameof(viewModel.CanEdit), source: viewModel)));
    }

    protected override void OnAppearing()
    {
        // After the base call, RefreshCommand reloads the steps each time the page appears.
        base.OnAppearing();
        ((StepsViewModel)BindingContext).RefreshCommand.Execute(null);
    }
}
