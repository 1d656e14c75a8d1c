/*
 * Routes the view models' dialog calls, under several names, to the platform dialogs of whatever
 * page is showing at the moment of each call.
 */
namespace DeathNotice.Services;

/// <summary>The current page's alert, confirm and prompt, under the names the view models use.</summary>
public sealed class DialogService
{
    /// <summary>
    /// Looked up again on every call: the Shell's current page first, else the first window's page;
    /// with neither of them, the call throws.
    /// </summary>
    private static Page Page => Shell.Current?.CurrentPage ?? Application.Current?.Windows.FirstOrDefault()?.Page
        ?? throw new InvalidOperationException("No page is showing.");

    public Task AlertAsync(string title, string message, string cancel = "OK") => Page.DisplayAlertAsync(title, message, cancel);

    public Task DisplayAlertAsync(string title, string message, string cancel) => AlertAsync(title, message, cancel);

    /// <summary>
    /// The alert's task is dropped, so the caller goes on at once without waiting for the answer,
    /// and a failure of the alert is not observed.
    /// </summary>
    public void ShowMessage(string title, string message) => _ = AlertAsync(title, message);

    public void ShowError(Exception ex) => ShowMessage("Error", ex.Message);

    public Task<bool> ConfirmAsync(string title, string message, string accept = "Yes", string cancel = "No")
        => Page.DisplayAlertAsync(title, message, accept, cancel);

    public Task<bool> DisplayConfirmAsync(string title, string message, string accept, string cancel) => ConfirmAsync(title, message, accept, cancel);

    public Task<bool> ShowQuestionAsync(string title, string message) => ConfirmAsync(title, message);

    /// <summary>
    /// A maxLength of -1 sets no limit on the length of the answer.
    /// </summary>
    public Task<string?> DisplayPromptAsync(string title, string message, string initialValue = "", int maxLength = -1)
        => Page.DisplayPromptAsync(title, message, maxLength: maxLength, initialValue: initialValue);

    /// <summary>The platform prompt has no masked field; the answer is not kept anywhere.</summary>
    public Task<string?> ShowPromptAsync(string title, string message, bool isPassword = false) => DisplayPromptAsync(title, message);
}
