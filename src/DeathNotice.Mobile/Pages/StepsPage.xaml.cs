using DeathNotice.Controls;
using DeathNotice.Models;
using DeathNotice.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace DeathNotice.Pages;

public partial class StepsPage : ContentPage
{
    public StepsPage()
    {
        InitializeComponent();
        MessagesList.ItemsSource = MainPage.MessagesViewModel?.CurrentPageMessages;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }
}
