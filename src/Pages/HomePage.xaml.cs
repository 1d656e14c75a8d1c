namespace DeathNotice.Pages;

using DeathNotice.Components;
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

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }
    
    private void InitializeComponent()
    {
        SetDynamicResource(BackgroundColorProperty, "ColorDefaultCell");
    }
}
