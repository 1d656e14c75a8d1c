/*
 * Shows one stored account entry: setting ItemId loads the record, decrypts its password through
 * the vault service and fills the bindable properties. Commands then open the website, copy
 * fields, toggle password masking, edit, delete and navigate back. The loaded record is kept in
 * _account so that delete can use its Id. A copied password is cleared from the clipboard after
 * ten seconds if it is still there. Editing is enabled only when the session user has Master
 * level.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeathNotice.Data;
using DeathNotice.Models;
using DeathNotice.Services;
using DeathNotice.Utilities;

namespace DeathNotice.ViewModels;

public partial class AccountDetailViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly VaultService _vault;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;
    /// <summary>
    /// Set only by a successful LoadAsync and null until then, which makes DeleteAsync return
    /// without doing anything.
    /// </summary>
    private AccountEntry? _account;

    [ObservableProperty] private int itemId;
    [ObservableProperty] private string accountTitle = "";
    [ObservableProperty] private string category = "";
    [ObservableProperty] private string websiteUrl = "";
    [ObservableProperty] private string username = "";
    [ObservableProperty] private string password = "";
    [ObservableProperty] private string accountNumber = "";
    [ObservableProperty] private string notes = "";
    [ObservableProperty] private bool passwordVisible;
    [ObservableProperty] private bool canEdit;
    [ObservableProperty] private bool hasWebsite;
    [ObservableProperty] private string backButtonText = "";

    /// <summary>
    /// The mask never reveals a short length: a 3-character password shows 8 asterisks, while a
    /// 12-character one shows 12.
    /// </summary>
    public string PasswordDisplay => PasswordVisible ? Password : new string('*', Math.Max(Password.Length, 8));
    public string PasswordToggleText => PasswordVisible ? "Hide" : "Show";

    public AccountDetailViewModel(AppDatabase database, VaultService vault, SessionService session, DialogService dialogs)
    {
        _database = database;
        _vault = vault;
        _session = session;
        _dialogs = dialogs;
    }

    /// <summary>
    /// The returned task is discarded, so setting ItemId starts loading without waiting for it to
    /// finish.
    /// </summary>
    partial void OnItemIdChanged(int value) => _ = LoadAsync(value);
    /// <summary>
    /// Both computed properties have no backing field, so their change notifications must be raised
    /// by hand when visibility flips.
    /// </summary>
    partial void OnPasswordVisibleChanged(bool value)
    {
        OnPropertyChanged(nameof(PasswordDisplay));
        OnPropertyChanged(nameof(PasswordToggleText));
    }

    public async Task LoadAsync(int id)
    {
        await RunBusyAsync(async () =>
        {
            var account = await _database.GetAccountEntryAsync(id);
            // A missing id throws here, before any bindable property is overwritten, so the
            // previously shown values remain.
            _account = account ?? throw new InvalidOperationException("Account was not found.");

            AccountTitle = account.Title;
            Category = account.Category;
            WebsiteUrl = account.WebsiteUrl;
            Username = account.Username;
            // A null decryption result becomes an empty string, so PasswordDisplay and the copy
            // commands never see null.
            Password = await _vault.ReadEncryptedTextAsync(account.PasswordEncrypted) ?? "";
            AccountNumber = account.AccountNumber;
            Notes = account.Notes;
            HasWebsite = !string.IsNullOrWhiteSpace(WebsiteUrl);
            // With no signed-in user the comparison is false and editing stays off.
            CanEdit = _session.User?.Level == LogInLevel.Master;
            BackButtonText = _session.User?.BackButtonText ?? "Back";
            // Assigning Password does not refresh the computed masked text, so that notification
            // is raised explicitly.
            OnPropertyChanged(nameof(PasswordDisplay));
        });
    }

    [RelayCommand]
    private async Task OpenWebsiteAsync()
    {
        var result = WebsiteNormalizer.NormalizeForOpening(WebsiteUrl);
        // A null result from the normalizer means there is no usable URL to open.
        if (result == null)
        {
            await _dialogs.AlertAsync("No Website URL", "Add a website URL to this account before opening it.");
            return;
        }

        try
        {
            // Any exception from the launcher is reported as a missing browser.
            await Launcher.Default.OpenAsync(result.Url);
        }
        catch
        {
            await _dialogs.AlertAsync("No Defined Browser", $"No browser is available to open {result.Url}.");
        }
    }

    [RelayCommand]
    private async Task CopyUsernameAsync() => await CopyAccountValueAsync(Username, "Username", "Username copied.");

    [RelayCommand]
    private async Task CopyPasswordAsync() => await CopyAccountValueAsync(Password, "Password", "Password copied for 10 seconds.");

    [RelayCommand]
    private async Task CopyAccountNumberAsync() => await CopyAccountValueAsync(AccountNumber, "Account Number", "Account number copied.");

    private async Task CopyAccountValueAsync(string? value, string label, string message)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            await _dialogs.AlertAsync("Nothing to Copy", $"{label} is blank.");
            return;
        }

        try
        {
            await Clipboard.Default.SetTextAsync(value);
            // Auto-clear depends on the label string, so the password command must pass exactly
            // "Password".
            if (label == "Password")
                ScheduleClipboardClear(value);
            await _dialogs.AlertAsync("Copied", message);
        }
        catch (Exception ex)
        {
            await _vault.WriteLogAsync($"AccountDetailViewModel.CopyAccountValueAsync({label}) failed: {ex}");
            await _dialogs.AlertAsync("Copy Failed", $"The {label.ToLowerInvariant()} could not be copied.");
        }
    }

    private void ScheduleClipboardClear(string copiedValue)
    {
        _ = Task.Run(async () =>
        {
            // This runs on a thread-pool thread, so each clipboard access is marshalled to the
            // main thread through AppThread.OnMainAsync.
            await Task.Delay(TimeSpan.FromSeconds(10));

            try
            {
                var currentValue = await AppThread.OnMainAsync(async () => await Clipboard.Default.GetTextAsync());
                // Clears only if the clipboard still holds the copied password, so text the user
                // copied in the meantime is left intact.
                if (currentValue == copiedValue)
                    await AppThread.OnMainAsync(async () => await Clipboard.Default.SetTextAsync(""));
            }
            catch (Exception ex)
            {
                await _vault.WriteLogAsync($"AccountDetailViewModel.ScheduleClipboardClear failed: {ex}");
            }
        });
    }

    [RelayCommand]
    private void TogglePassword() => PasswordVisible = !PasswordVisible;

    [RelayCommand]
    private async Task EditAsync()
    {
        // An ItemId of 0 means no entry is set, so no navigation happens.
        if (ItemId > 0)
            await Shell.Current.GoToAsync($"{PageRoutes.AddOrEdit}?type=account&id={ItemId}");
    }

    [RelayCommand]
    private async Task DeleteAsync()
    {
        if (_account == null)
            return;

        if (!await _dialogs.ConfirmAsync("Delete Account Entry?", $"Delete {AccountTitle} from this vault?", "Delete", "Cancel"))
            return;

        await RunBusyAsync(async () =>
        {
            // The vault is flagged as modified before the delete runs.
            _session.Kickout.MarkVaultModified();
            await _database.DeleteAccountEntryAsync(_account.Id);
            // Returns one level up, because the deleted entry's page no longer has anything to
            // show.
            await Shell.Current.GoToAsync("..");
        });
    }

    [RelayCommand]
    private async Task GoBackAsync() => await Shell.Current.GoToAsync("..");
}
