/*
 * Edits one guide step. Setting ItemId loads the step, or a new one for ids of zero or less, into
 * the editable fields, then refills the account and contact pick lists. The insert commands append
 * a link snippet for the chosen account or contact to the body. Save copies the fields back into
 * the step, stores it and navigates back. Cancel only navigates back.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeathNotice.Data;
using DeathNotice.Models;
using DeathNotice.Services;

namespace DeathNotice.ViewModels;

public partial class StepEditViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly DialogService _dialogs;
    private readonly ObservableCollection<GuideLinkPickItem> _accounts = new();
    private readonly ObservableCollection<GuideLinkPickItem> _contacts = new();
    private GuideStep? _step;

    [ObservableProperty]
    private int itemId;

    [ObservableProperty]
    private string stepTitle;

    [ObservableProperty]
    private string body;

    [ObservableProperty]
    private string sortOrderText;

    [ObservableProperty]
    private GuideLinkPickItem? selectedAccount;

    [ObservableProperty]
    private GuideLinkPickItem? selectedContact;

    [ObservableProperty]
    private bool hasAccounts;

    [ObservableProperty]
    private bool hasContacts;

    public StepEditViewModel(AppDatabase database, DialogService dialogs)
    {
        _database = database;
        _dialogs = dialogs;
    }

    public ObservableCollection<GuideLinkPickItem> Accounts => _accounts;

    public ObservableCollection<GuideLinkPickItem> Contacts => _contacts;

    /// <summary>
    /// Loading starts on every ItemId change; the task is not awaited, so fields and lists fill in
    /// after the setter returns.
    /// </summary>
    partial void OnItemIdChanged(int value) => _ = LoadAsync(value);

    private async Task LoadAsync(int id)
    {
        // An id of zero or less is not looked up; a fresh GuideStep is edited and gets stored on
        // save.
        _step = id > 0
            ? await _database.GetStepAsync(id)
            : new GuideStep();

        StepTitle = _step.Title;
        Body = _step.Body;
        SortOrderText = _step.SortOrder.ToString();

        await FillAccountsAsync();
        await FillContactsAsync();
    }

    [RelayCommand]
    private async Task InsertAccountLinkAsync() => await ConfirmPickAndAppendAsync(StepLinkKind.Account);

    [RelayCommand]
    private async Task InsertContactLinkAsync() => await ConfirmPickAndAppendAsync(StepLinkKind.Contact);

    /// <summary>
    /// The Has flags come from the fill methods. An empty list shows an alert naming the tab, e.g.
    /// "contacts" on "Parties" for Contact, while a missing selection just returns.
    /// </summary>
    private async Task ConfirmPickAndAppendAsync(StepLinkKind kind)
    {
        var hasItems = kind == StepLinkKind.Account ? HasAccounts : HasContacts;
        var tabName = kind == StepLinkKind.Account ? "Accounts" : "Parties";
        var noun = kind == StepLinkKind.Account ? "accounts" : "contacts";

        if (!hasItems)
        {
            await _dialogs.AlertAsync(
                "No links",
                $"Nothing to link. Add {noun} on the {tabName} tab first.");
            return;
        }

        var selected = kind == StepLinkKind.Account ? SelectedAccount : SelectedContact;
        if (selected == null)
            return;

        await AppendLinkSnippetAsync(kind, selected);
    }

    private async Task AppendLinkSnippetAsync(StepLinkKind kind, GuideLinkPickItem selected)
    {
        // An account pick's own Id is the account id; a contact pick uses RelatedAccountId, and
        // its own Id becomes contactId. If no account is found, an AccountEntry holding only that
        // Id is used so a snippet is still built.
        var accountId = kind == StepLinkKind.Account ? selected.Id : selected.RelatedAccountId!.Value;
        var account = await _database.GetAccountEntryAsync(accountId) ?? new AccountEntry { Id = accountId };

        int? contactId = null;
        if (kind == StepLinkKind.Contact)
            contactId = selected.Id;

        var snippet = AccountLinkSnippets.ToSnippet(account, kind, contactId);
        // A blank body becomes just the snippet; otherwise the trimmed body, a CRLF and the
        // snippet, e.g. "Call bank  " becomes "Call bank\r\n" plus the snippet.
        Body = string.IsNullOrWhiteSpace(Body)
            ? snippet
            : $"{Body.Trim()}\r\n{snippet}";
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // If Save runs before loading has set _step, a new step is created here.
        _step ??= new GuideStep();
        _step.Title = StepTitle ?? "";
        _step.Body = Body ?? "";
        // Unparseable text keeps the earlier order: "abc" leaves 3 as 3, while "7" sets 7.
        _step.SortOrder = int.TryParse(SortOrderText, out var sort) ? sort : _step.SortOrder;
        // The "O" format writes a round-trip ISO 8601 UTC timestamp.
        _step.UpdatedAt = DateTime.UtcNow.ToString("O");

        await _database.SaveStepAsync(_step);
        await Shell.Current.GoToAsync("..");
    }

    [RelayCommand]
    private async Task CancelAsync() => await Shell.Current.GoToAsync("..");

    private async Task FillAccountsAsync()
    {
        // The HasAccounts flag set next is what the insert commands check for an empty list.
        _accounts.ReplaceWith((await _database.GetAccountsAsync()).Select(a => new GuideLinkPickItem { Id = a.Id, Title = a.Title }));
        HasAccounts = _accounts.Count > 0;
    }

    private async Task FillContactsAsync()
    {
        _contacts.ReplaceWith((await _database.GetContactsAsync()).Select(c => new GuideLinkPickItem { Id = c.Id, Title = c.Name, RelatedAccountId = 0 }));
        HasContacts = _contacts.Count > 0;
    }
}
