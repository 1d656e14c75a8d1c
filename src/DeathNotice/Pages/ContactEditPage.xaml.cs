/*
 * Shows an editable contact form bound to a ContactEditViewModel, which receives data from the
 * navigation query's id and again each time the page appears. The view-model constructor chains to
 * the parameterless one, so styling, the localized title and the profile subscription run before
 * the binding context and layout are set.
 */
namespace DeathNotice.Pages;

using DeathNotice.Components;
using DeathNotice.Services;
using Microsoft.Maui.Controls;
using DeathNotice.ViewModels;

[QueryProperty(nameof(ItemId), "id")]
public class ContactEditPage : ContentPage
{
    public string ItemId
    {
        set
        {
            // The id is ignored unless the binding context is already a ContactEditViewModel, so
            // an id applied to a page built without one loads nothing.
            if (BindingContext is ContactEditViewModel vm)
                vm.LoadItemCommand.Execute(value);
        }
    }

    public ContactEditPage()
    {
        InitializeComponent();
        UserProfileService.Subscribe(this);
    }

    public ContactEditPage(ContactEditViewModel vm) : this()
    {
        BindingContext = vm;
        Content = new ScrollView
        {
            Content = PageParts.Stack(
                PageParts.Field("Name", nameof(vm.PersonName)),
                PageParts.Field("Relationship", nameof(vm.Relationship)),
                PageParts.Text(nameof(vm.PhoneFieldLabel)),
                PageParts.Field("Phone", nameof(vm.Phone)),
                PageParts.Field("Email", nameof(vm.Email)),
                PageParts.Notes("Notes", nameof(vm.Notes)),
                PageParts.Row(
                    PageParts.Action("Save", vm.SaveCommand),
                    PageParts.Action("Send email", vm.EmailCommand),
                    PageParts.Action("Cancel", vm.CancelCommand)))
        };
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ((ContactEditViewModel)BindingContext).LoadDataCommand.ExecuteAsync("Contact");
    }

    private void InitializeComponent()
    {
        SetDynamicResource(BackgroundColorProperty, "ColorDefaultCell");
        Title = LocalizationResourceManager.Instance["TitleContact"];
    }
}
