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
            if (BindingContext is ContactEditViewModel vm)
                vm.LoadItemCommand.Execute(value);
        }
    }

    public ContactEditPage()
    {
        InitializeComponent();
        UserProfileService.Subscribe(this);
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
