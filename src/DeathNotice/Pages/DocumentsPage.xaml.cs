/*
 * Lists guide documents with view, open and delete actions, and refreshes the list each time the
 * page appears once the view-model constructor has set the binding context.
 */
namespace DeathNotice.Pages;

using DeathNotice.Components;
using DeathNotice.Services;
using DeathNotice.Models;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;

public class DocumentsPage : ContentPage
{
    public DocumentsPage()
    {
        InitializeComponent();

        UserProfileService.Subscribe(this);
    }

    public DocumentsPage(DeathNotice.ViewModels.DocumentsViewModel vm) : this()
    {
        BindingContext = vm;
        DesktopShell.AttachInPageNav(this);
        // The View button's parameter is bound to "." so it receives the whole GuideDocument item.
        // Its command navigates to the DocumentViewPage route with the item's Id as the id query
        // value, which that page's ItemId setter forwards to LoadItemCommand. A parameter that is
        // not a GuideDocument makes the cast throw.
        Content = new ScrollView
        {
            Content = PageParts.Stack(
                PageParts.Action("Add document", vm.AddCommand).Shown(nameof(vm.CanEdit)),
                PageParts.List(nameof(vm.Documents), () => PageParts.Stack(
                    PageParts.Text(nameof(GuideDocument.Title), 17),
                    PageParts.Row(
                        new Button { Text = "View" }.With(b => b.SetBinding(Button.CommandParameterProperty, "."))
                            .With(b => b.Command = new Command(async d => await Shell.Current.GoToAsync($"{nameof(DocumentViewPage)}?id={((GuideDocument)d!).Id}"))),
                        PageParts.ItemAction("Open", vm.OpenCommand),
                        PageParts.ItemAction("Delete", vm.DeleteCommand)))))
        };
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ((DeathNotice.ViewModels.DocumentsViewModel)BindingContext).RefreshCommand.ExecuteAsync(null);
    }

    private void InitializeComponent()
    {
        SetDynamicResource(BackgroundColorProperty, "ColorDefaultCell");
        Title = LocalizationResourceManager.Instance["TitleDocuments"];
    }
}
