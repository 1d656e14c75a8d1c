/*
 * Base for view models: a title, a busy flag and loading text for the views to bind to.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DeathNotice.ViewModels;

public abstract partial class BaseViewModel : ObservableObject
{
    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    private string title = string.Empty;

    [ObservableProperty]
    private string loadingText = string.Empty;

    /// <summary>
    /// The finally block clears IsBusy even when the work throws.
    /// </summary>
    protected async Task RunBusyAsync(Func<Task> work)
    {
        IsBusy = true;
        try
        {
            await work();
        }
        finally
        {
            IsBusy = false;
        }
    }
}
