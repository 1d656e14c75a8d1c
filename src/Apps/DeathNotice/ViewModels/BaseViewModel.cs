using CommunityToolkit.Mvvm.ComponentModel;

namespace DeathNotice.ViewModels;

public abstract partial class BaseViewModel : ObservableObject
{
    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    private string title = string.Empty;
}
