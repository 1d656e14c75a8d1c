namespace DeathNotice.Pages;

using DeathNotice.ViewModels;
using DeathNotice.Components;
using DeathNotice.Services;
using Microsoft.Maui.Controls;

public class GatePage : ContentPage
{
    public GatePage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }
    
    private void InitializeComponent()
    {
        SetDynamicResource(Microsoft.Maui.Controls.ContentPage.BackgroundColorProperty, "ColorDefaultCell");
    }
}
