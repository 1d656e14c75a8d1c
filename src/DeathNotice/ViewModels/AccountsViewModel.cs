/*
 * Shows accounts as cards, two per row, grouped by category. RefreshAsync walks the stored
 * categories in order and collects the matching accounts, compared case-insensitively and sorted
 * by title. Accounts whose category matches no stored name go into a final "Uncategorized" group.
 * Each card carries the view model's OpenCommand, which opens that account's detail page. AddAsync
 * opens the editor only when the session allows editing.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeathNotice.Data;
using DeathNotice.Models;
using DeathNotice.Services;

namespace DeathNotice.ViewModels;

/// <summary>
/// Flattened card data; OpenCommand is copied into every item so a card can bind to it from its own
/// context.
/// </summary>
public sealed class AccountListItem
{
    public int Id { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Category { get; init; } = string.Empty;
    public string Subtitle { get; init; } = string.Empty;
    public IRelayCommand<AccountListItem> OpenCommand { get; init; } = null!;
}

/// <summary>
/// One visual row: Right is null when a group has an odd number of items.
/// </summary>
public sealed class AccountCardRow
{
    public AccountListItem Left { get; init; } = null!;
    public AccountListItem? Right { get; init; }
    public bool HasRight => Right is not null;
}

public sealed class AccountGroup
{
    private readonly string _name;
    private readonly IReadOnlyList<AccountCardRow> _rows;

    public AccountGroup(string name, IEnumerable<AccountListItem> items)
    {
        _name = name;
        // Chunk(2) pairs items in order; for example 5 items give rows (1,2), (3,4) and (5, no
        // right card).
        _rows = items.Chunk(2).Select(pair => new AccountCardRow
        {
            Left = pair[0],
            Right = pair.Length > 1 ? pair[1] : null,
        }).ToList();
    }

    public string Name => _name;
    public IReadOnlyList<AccountCardRow> Rows => _rows;
}

public partial class AccountsViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;
    private readonly ObservableCollection<AccountGroup> _groups = [];

    public ObservableCollection<AccountGroup> Groups => _groups;

    public AccountsViewModel(AppDatabase database, SessionService session, DialogService dialogs)
    {
        _database = database;
        _session = session;
        _dialogs = dialogs;
        Title = "Accounts";
    }

    [ObservableProperty]
    private bool canEdit;

    [ObservableProperty]
    private bool hasAccounts;

    [RelayCommand]
    private async Task RefreshAsync()
    {
        IsBusy = true;
        try
        {
            CanEdit = _session.CanEdit;
            var accounts = await _database.GetAccountsAsync();
            // Cleared before the empty check, so a refresh that finds no accounts leaves no stale
            // groups.
            _groups.Clear();

            HasAccounts = accounts.Any();
            if (!HasAccounts)
                return;

            // Case-insensitive, so an account filed as "bank" under a stored "Bank" category is
            // not counted again as uncategorized.
            var grouped = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var categories = await _database.GetAccountCategoriesAsync();
            foreach (var category in categories)
            {
                var items = accounts
                    .Where(a => string.Equals(a.Category, category.Name, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(a => a.Title, StringComparer.OrdinalIgnoreCase)
                    .Select(Map)
                    .ToList();
                // Categories with no matching accounts produce no group and are not marked as
                // grouped.
                if (items.Count == 0)
                    continue;
                grouped.Add(category.Name);
                _groups.Add(new AccountGroup(category.Name, items));
            }

            // Catches accounts whose category matches no stored category name.
            var uncategorized = accounts
                .Where(a => !grouped.Contains(a.Category))
                .OrderBy(a => a.Title, StringComparer.OrdinalIgnoreCase)
                .Select(Map)
                .ToList();
            if (uncategorized.Count > 0)
                _groups.Add(new AccountGroup("Uncategorized", uncategorized));
        }
        finally
        {
            // Also runs on the early return for an empty list, so the busy flag is always cleared.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private Task OpenAsync(AccountListItem item) => Shell.Current.GoToAsync($"accountdetail?itemId={item.Id}");

    [RelayCommand]
    private async Task AddAsync()
    {
        if (!_session.CanEdit)
        {
            // In the Edit state, editing is blocked only because the vault is locked; any other
            // state needs a sign-in.
            await _dialogs.AlertAsync("View only", _session.State == AccessState.Edit
                ? "Unlock the vault to create accounts."
                : "Sign in to make changes.");
            return;
        }

        await Shell.Current.GoToAsync("accountedit?isEdit=false");
    }

    /// <summary>
    /// The subtitle shows the username, falling back to the website URL when the username is blank.
    /// </summary>
    private AccountListItem Map(AccountEntry x) => new()
    {
        Id = x.Id,
        Title = x.Title,
        Category = x.Category,
        Subtitle = string.IsNullOrWhiteSpace(x.Username) ? x.WebsiteUrl : x.Username,
        OpenCommand = OpenCommand,
    };
}
