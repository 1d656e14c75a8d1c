/*
 * Edits one account. Setting ItemId loads the category list and the stored entry into the bindable
 * fields. SaveAsync checks the title and copies the fields back into the same _account object. It
 * records the category, then creates or updates the encrypted account depending on the entry's Id.
 * Finally it starts a backup sync and icon caching without awaiting either, and navigates back.
 * _account is the state that carries the loaded entry through to the save.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeathNotice.Data;
using DeathNotice.Models;
using DeathNotice.Services;

namespace DeathNotice.ViewModels;

public partial class AccountEditViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly VaultService _vault;
    private readonly DialogService _dialogs;
    private readonly DataBackupService _backup;
    /// <summary>
    /// Replaced on every load; SaveAsync mutates this instance, so its Id decides between create
    /// and update.
    /// </summary>
    private AccountEntry _account = new();
    private readonly ObservableCollection<string> _categories = [];

    public ObservableCollection<string> Categories => _categories;

    public AccountEditViewModel(AppDatabase database, VaultService vault, DialogService dialogs, DataBackupService backup)
    {
        _database = database;
        _vault = vault;
        _dialogs = dialogs;
        _backup = backup;
        Title = "Account";
    }

    [ObservableProperty]
    private int itemId;

    /// <summary>
    /// The load is discarded rather than awaited, so its exceptions are not observed here; any new
    /// value, including 0, reloads the form.
    /// </summary>
    partial void OnItemIdChanged(int value) => _ = LoadAsync();

    [ObservableProperty]
    private string accountTitle = string.Empty;

    [ObservableProperty]
    private string category = string.Empty;

    [ObservableProperty]
    private string websiteUrl = string.Empty;

    [ObservableProperty]
    private string username = string.Empty;

    [ObservableProperty]
    private string password = string.Empty;

    [ObservableProperty]
    private string accountNumber = string.Empty;

    [ObservableProperty]
    private string notes = string.Empty;

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (string.IsNullOrWhiteSpace(AccountTitle))
        {
            await _dialogs.AlertAsync("Required", "Title is required.");
            return;
        }

        _account.Title = AccountTitle.Trim();
        // A blank or whitespace category is stored as "Uncategorized", and that name is then added
        // to the category table like any other.
        _account.Category = string.IsNullOrWhiteSpace(Category) ? "Uncategorized" : Category.Trim();
        _account.WebsiteUrl = WebsiteUrl.Trim();
        // Username, password and notes are saved exactly as typed; only title, category, URL and
        // account number are trimmed.
        _account.Username = Username;
        _account.Password = Password;
        _account.AccountNumber = AccountNumber.Trim();
        // The icon path is derived from the already-trimmed URL, so it matches the URL that is
        // saved.
        _account.IconPath = AccountIconService.BuildCachedIconPath(_account.WebsiteUrl);
        _account.Notes = Notes;

        await _database.SaveCategoryIfNewAsync(_account.Category);
        // An Id of 0 means the entry was never stored, so a new record with a freshly generated
        // GUID string is created.
        if (_account.Id == 0)
        {
            var record = new AccountRecord { AccountId = Guid.NewGuid().ToString("D") };
            await _vault.SaveEncryptedAccountAsync(record, "Account", _account.ToPlainAccount(), _account);
        }
        else
        {
            // Existing entries get their icon path written directly as well as through the
            // encrypted update.
            await _database.UpdateAccountIconAsync(_account.Id, _account.IconPath);
            await _vault.UpdateEncryptedAccountAsync(_account.Id, "Account", _account.ToPlainAccount(), _account);
        }
        SaveCommand.NotifyCanExecuteChanged();
        // Not awaited: navigation continues even if the backup sync fails.
        _ = _backup.SyncRuntimeToStorageAsync();

        if (!string.IsNullOrWhiteSpace(_account.WebsiteUrl))
            _ = Task.Run(() => AccountIconService.TryCacheIconAsync(_account.WebsiteUrl, CancellationToken.None));

        await Shell.Current.GoToAsync("..");
    }

    [RelayCommand]
    private Task CancelAsync() => Shell.Current.GoToAsync("..");

    [RelayCommand]
    private async Task LoadAsync()
    {
        var categories = await _database.GetAccountCategoriesAsync();
        Categories.Clear();
        foreach (var item in categories)
            Categories.Add(item.Name);

        // When ItemId is 0 or no stored entry is found, a blank entry is used, so the form starts
        // empty.
        _account = ItemId == 0
            ? new AccountEntry()
            : await _database.GetAccountEntryAsync(ItemId) ?? new AccountEntry();

        AccountTitle = _account.Title;
        Category = _account.Category;
        WebsiteUrl = _account.WebsiteUrl;
        Username = _account.Username;
        Password = _account.Password;
        AccountNumber = _account.AccountNumber;
        Notes = _account.Notes;
    }
}
