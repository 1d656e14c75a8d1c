namespace DeathNotice.Pages;

using Microsoft.Maui.Controls;
using DeathNotice.ViewModels;
using DeathNotice.Components;

[QueryProperty(nameof(ItemId), "id")]
public class DocumentViewPage : ContentPage
{
    public string ItemId
    {
        set
        {
            if (BindingContext is DocumentViewViewModel vm)
                vm.LoadItemCommand.Execute(value);
        }
    }

    public DocumentViewPage()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        SetDynamicResource(BackgroundColorProperty, "ColorDefaultCell");
    }
}
