/*
 * Lists the user's contacts with call, edit and delete actions on each item, and reloads them from
 * the view model every time the page appears. Each template field binds by property name to a
 * PersonContact item, while the add button's visibility binds to the view model's CanEdit.
 */
namespace DeathNotice.Pages;

using DeathNotice.Components;
using DeathNotice.Services;
using DeathNotice.Models;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;

public class ContactsPage : ContentPage
{
    public ContactsPage()
    {
        InitializeComponent();
        UserProfileService.Subscribe(this);
    }

    public ContactsPage(DeathNotice.ViewModels.ContactsViewModel vm) : this()
    {
        BindingContext = vm;
        DesktopShell.AttachInPageNav(this);
        Content = new ScrollView
        {
            Content = PageParts.Stack(
                PageParts.Action("Add contact", vm.AddCommand).Shown(nameof(vm.CanEdit)),
                PageParts.List(nameof(vm.Contacts), () => PageParts.Stack(
                    PageParts.Text(nameof(PersonContact.Name), 17),
                    PageParts.Text(nameof(PersonContact.Relationship)),
                    PageParts.Text(nameof(PersonContact.Phone)),
                    PageParts.Row(
                        PageParts.ItemAction("Call", vm.CallCommand),
                        PageParts.ItemAction("Edit", vm.EditCommand),
                        PageParts.ItemAction("Delete", vm.DeleteCommand)))))
        };
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // This relies on BindingContext being a ContactsViewModel, as set by the second
        // constructor. The refresh runs on every appearance, not just the first.
        await ((DeathNotice.ViewModels.ContactsViewModel)BindingContext).RefreshCommand.ExecuteAsync(null);
    }

    private void InitializeComponent()
    {
        SetDynamicResource(BackgroundColorProperty, "ColorDefaultCell");

        Title = LocalizationResourceManager.Instance["TitleContacts"];
    }
}
