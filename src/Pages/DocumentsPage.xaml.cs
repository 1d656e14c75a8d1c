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

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ((DeathNotice.ViewModels.DocumentsViewModel)BindingContext).LoadDataCommand.ExecuteAsync(null);
    }

    private void InitializeComponent()
    {
        SetDynamicResource(BackgroundColorProperty, "ColorDefaultCell");
        Title = LocalizationResourceManager.Instance["TitleDocuments"];
    }
}
