/*
 * Backs an administrator-only screen for listing, adding, renaming and deleting account categories
 * stored in AppDatabase. RefreshAsync checks the session's admin flag and then reloads the whole
 * Categories collection from the database. Add, edit and delete each end by calling it once their
 * database call returns, so the list is re-read rather than patched locally and the admin check
 * runs again. Add and edit share ExistsNameAsync, which rejects a name that matches an existing
 * category regardless of case or surrounding spaces.
 */
using System.Collections.ObjectModel;
using DeathNotice.Data;
using DeathNotice.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeathNotice.Models;

namespace DeathNotice.ViewModels;

public partial class CategoriesViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;

    /// <summary>
    /// Set to true only after an admin load succeeds; a failed load leaves the previous value in
    /// place.
    /// </summary>
    [ObservableProperty]
    private bool canEdit;

    [ObservableProperty]
    private string newCategoryName;

    public ObservableCollection<AccountCategory> Categories { get; } = [];

    public CategoriesViewModel(AppDatabase database, SessionService session, DialogService dialogs)
    {
        _database = database;
        _session = session;
        _dialogs = dialogs;
        newCategoryName = string.Empty;
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // Non-admins get an emptied list, an alert and navigation back, so the screen is left
        // without showing any categories.
        if (!_session.IsAdmin)
        {
            CanEdit = false;
            Categories.Clear();
            await _dialogs.DisplayAlertAsync("Settings", "Only administrators can manage categories.", "OK");
            await Shell.Current.GoToAsync("..");
            return;
        }

        LoadingText = "Loading categories...";
        IsBusy = true;
        try
        {
            var items = await _database.GetAccountCategoriesAsync();
            // The list is cleared only after the fetch returns, so a failed load keeps the
            // previous list on screen.
            Categories.Clear();
            foreach (var c in items)
                Categories.Add(c);

            CanEdit = true;
        }
        catch (Exception ex)
        {
            // Load failures are reported with the exception message instead of being rethrown to
            // the command.
            await _dialogs.DisplayAlertAsync("Error", ex.Message, "OK");
        }
        finally
        {
            // Runs on success and failure alike, so a thrown database error does not leave the
            // busy indicator set.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        // A null entry is treated as empty, and surrounding spaces are dropped, so "  Travel " is
        // checked and stored as "Travel".
        var name = (NewCategoryName ?? string.Empty).Trim();
        if (name.Length == 0)
        {
            await _dialogs.DisplayAlertAsync("Validation", "Category name is required.", "OK");
            return;
        }

        if (await ExistsNameAsync(name))
        {
            await _dialogs.DisplayAlertAsync("Duplicate", "This category name already exists.", "OK");
            return;
        }

        await _database.SaveAccountCategoryAsync(new AccountCategory { Name = name });
        // The field is cleared only after a successful save, so a rejected name stays in the field
        // for correction.
        NewCategoryName = string.Empty;
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task EditAsync(AccountCategory? category)
    {
        if (category is null)
            return;

        // A cancelled prompt returns null and falls back to the current name. That name then
        // passes the duplicate check because the category's own Id is excluded, so the category is
        // saved unchanged.
        var currentName = (await _dialogs.DisplayPromptAsync(
            "Edit Category",
            "New category name",
            initialValue: category.Name,
            maxLength: 100)) ?? category.Name;

        var updatedName = currentName.Trim();
        if (updatedName.Length == 0)
        {
            await _dialogs.DisplayAlertAsync("Validation", "Category name is required.", "OK");
            return;
        }

        if (await ExistsNameAsync(updatedName, category.Id))
        {
            await _dialogs.DisplayAlertAsync("Duplicate", "This category name already exists.", "OK");
            return;
        }

        // The bound object is changed in place before saving, and the refresh afterwards replaces
        // it with freshly loaded records.
        category.Name = updatedName;
        await _database.SaveAccountCategoryAsync(category);
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task DeleteAsync(AccountCategory? category)
    {
        if (category is null)
            return;

        var confirmed = await _dialogs.DisplayConfirmAsync(
            "Confirm Delete",
            $"Delete category '{category.Name}'?",
            "Yes",
            "No");

        if (!confirmed)
            return;

        await _database.DeleteAccountCategoryAsync(category.Id);
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task GoBackAsync() => await Shell.Current.GoToAsync("..");

    /// <summary>
    /// Compares against trimmed stored names and ignores case, so "banking" collides with " Banking
    /// ". excludeId skips one record so that an edited category can keep its own name; Add passes
    /// no value, so the default 0 is used.
    /// </summary>
    private async Task<bool> ExistsNameAsync(string name, int excludeId = 0)
        => (await _database.GetAccountCategoriesAsync()).Any(c => c.Id != excludeId && string.Equals(c.Name.Trim(), name, StringComparison.OrdinalIgnoreCase));
}
