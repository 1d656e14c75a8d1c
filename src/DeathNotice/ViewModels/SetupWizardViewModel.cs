/*
 * Drives a first-run setup: the user chooses to start or skip, reads a privacy note, enters two
 * names, and then gives optional email, bank and utility details. Each group of details is saved
 * to the database when Next leaves its step. The integer Step property is the only state the view
 * reads to pick a page; every Is…/Show…/text property is computed from it, and OnStepChanged
 * re-raises their notifications. Next branches on the current step and calls the matching save
 * helper before advancing. Every path that reaches the done page calls FinishAsync, which marks
 * setup complete and runs the badge check.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeathNotice.Data;
using DeathNotice.Services;

namespace DeathNotice.ViewModels;

public partial class SetupWizardViewModel : BaseViewModel
{
    readonly AppDatabase _database;
    readonly VaultService _vault;
    readonly DataBackupService _backup;
    readonly BrandService _brand;

    /// <summary>
    /// Step indices in display order; ShowBack's range test and Back's Step-- both rely on these
    /// values being consecutive in this order.
    /// </summary>
    private const int ChoiceStep = 0;
    private const int PrivacyStep = 1;
    private const int NamesStep = 2;
    private const int EmailStep = 3;
    private const int BankStep = 4;
    private const int UtilitiesStep = 5;
    private const int DoneStep = 6;

    /// <summary>
    /// Current wizard page, from 0 (choice) to 6 (done); setting it triggers OnStepChanged.
    /// </summary>
    [ObservableProperty] int step;
    /// <summary>
    /// The save helpers treat a blank field as not entered, and they trim every field before
    /// storing except the passwords and access codes.
    /// </summary>
    [ObservableProperty] private string recipientName = string.Empty;
    [ObservableProperty] private string authorName = string.Empty;
    [ObservableProperty] private string emailAddress = string.Empty;
    [ObservableProperty] private string emailPassword = string.Empty;
    [ObservableProperty] private string emailWebsite = string.Empty;
    [ObservableProperty] private string emailAccessNotes = string.Empty;
    [ObservableProperty] private string bankName = string.Empty;
    [ObservableProperty] private string bankAccountNumber = string.Empty;
    [ObservableProperty] private string bankUsername = string.Empty;
    [ObservableProperty] private string bankPassword = string.Empty;
    [ObservableProperty] private string bankWebsite = string.Empty;
    [ObservableProperty] private string bankAccessNotes = string.Empty;
    [ObservableProperty] private string electricAccount = string.Empty;
    [ObservableProperty] private string electricAccessCode = string.Empty;
    [ObservableProperty] private string electricWebsite = string.Empty;
    [ObservableProperty] private string waterAccount = string.Empty;
    [ObservableProperty] private string waterAccessCode = string.Empty;
    [ObservableProperty] private string waterWebsite = string.Empty;
    [ObservableProperty] private string gasAccount = string.Empty;
    [ObservableProperty] private string gasAccessCode = string.Empty;
    [ObservableProperty] private string gasWebsite = string.Empty;
    [ObservableProperty] private string internetAccount = string.Empty;
    [ObservableProperty] private string internetAccessCode = string.Empty;
    [ObservableProperty] private string internetWebsite = string.Empty;

    public bool IsChoiceStep => Step == ChoiceStep;
    public bool IsPrivacyStep => Step == PrivacyStep;
    public bool IsNamesStep => Step == NamesStep;
    public bool IsEmailStep => Step == EmailStep;
    public bool IsBankStep => Step == BankStep;
    public bool IsUtilitiesStep => Step == UtilitiesStep;
    public bool IsDoneStep => Step == DoneStep;
    /// <summary>
    /// Navigation is hidden on the choice page, and Back is offered only from the names page
    /// through the utilities page.
    /// </summary>
    public bool ShowStepNav => Step > ChoiceStep;
    public bool ShowBack => Step is >= NamesStep and < DoneStep;
    public bool ShowSkipRemaining => Step == EmailStep || Step == BankStep || Step == UtilitiesStep;
    /// <summary>
    /// Privacy counts as step 1, so each index matches its displayed number (EmailStep, 3, gives
    /// "Step 3 of 5"); the choice and done pages get an empty string.
    /// </summary>
    public string ProgressText => Step switch
    {
        PrivacyStep => "Step 1 of 5 — privacy",
        NamesStep => "Step 2 of 5 — contacts",
        EmailStep => "Step 3 of 5 — your email",
        BankStep => "Step 4 of 5 — your bank",
        UtilitiesStep => "Step 5 of 5 — utilities",
        _ => string.Empty
    };
    /// <summary>
    /// The label changes on the last data page because Next there also finishes setup.
    /// </summary>
    public string NextButtonText => Step == UtilitiesStep ? "Create my vault" : "Next";
    public string PrivacyNoUploadText =>
        "Your passwords, notes, and account details stay on this phone. There is no account, no server, "
        + "no tracking, and BELDEDEX never uploads your vault. Nothing you enter leaves your device until "
        + "you make a copy yourself with Settings → Offline backup (encrypted).";

    public SetupWizardViewModel(AppDatabase database, VaultService vault, DataBackupService backup,
        BrandService brand)
    {
        _database = database;
        _vault = vault;
        _backup = backup;
        _brand = brand;
    }

    /// <summary>
    /// Generated hook that runs after Step changes; the computed properties have no backing fields,
    /// so without these notifications bound views would keep showing the old page.
    /// </summary>
    partial void OnStepChanged(int value)
    {
        OnPropertyChanged(nameof(IsChoiceStep));
        OnPropertyChanged(nameof(IsPrivacyStep));
        OnPropertyChanged(nameof(IsNamesStep));
        OnPropertyChanged(nameof(IsEmailStep));
        OnPropertyChanged(nameof(IsBankStep));
        OnPropertyChanged(nameof(IsUtilitiesStep));
        OnPropertyChanged(nameof(IsDoneStep));
        OnPropertyChanged(nameof(ShowStepNav));
        OnPropertyChanged(nameof(ShowBack));
        OnPropertyChanged(nameof(ShowSkipRemaining));
        OnPropertyChanged(nameof(ProgressText));
        OnPropertyChanged(nameof(NextButtonText));
    }

    [RelayCommand]
    void StartWizard() => Step = PrivacyStep;

    [RelayCommand]
    async Task SkipWizard()
    {
        // From the choice page, setup is marked complete directly, without moving to the done page
        // or running the badge check that FinishAsync adds.
        if (Step <= ChoiceStep)
        {
            await _vault.MarkSetupCompleteAsync();
            return;
        }

        // No save helper runs here, so anything typed on the current page is not stored.
        Step = DoneStep;
        await FinishAsync();
    }

    [RelayCommand]
    void Back()
    {
        // The floor is PrivacyStep, so Back never returns to the choice page.
        if (Step > PrivacyStep)
            Step--;
    }

    [RelayCommand]
    async Task Next()
    {
        // Each branch returns after advancing, so one call moves exactly one step; on the choice
        // or done page no branch matches and nothing happens.
        if (Step == PrivacyStep)
        {
            Step = NamesStep;
            return;
        }

        if (Step == NamesStep)
        {
            // Both names are required; if either is blank an alert is shown and Step stays where
            // it is.
            if (string.IsNullOrWhiteSpace(RecipientName) || string.IsNullOrWhiteSpace(AuthorName))
            {
                await Shell.Current.DisplayAlert(_brand.DisplayName, "Please enter both names before continuing.", "OK");
                return;
            }

            // The trimmed names go into the existing settings record, which is saved before Step
            // advances, so an exception from the save leaves the user on this page.
            var settings = await _database.GetSettingsAsync();
            (settings.RecipientName, settings.AuthorName) = (RecipientName.Trim(), AuthorName.Trim());
            await _database.SaveSettingsAsync(settings);

            Step = EmailStep;
            return;
        }

        if (Step == EmailStep)
        {
            await SaveEmailIfEnteredAsync();
            Step = BankStep;
            return;
        }

        if (Step == BankStep)
        {
            await SaveBankIfEnteredAsync();
            Step = UtilitiesStep;
            return;
        }

        if (Step == UtilitiesStep)
        {
            await SaveUtilitiesIfEnteredAsync();
            // Step is set to done before FinishAsync, so the done page appears while setup is
            // being finalized.
            Step = DoneStep;
            await FinishAsync();
        }
    }

    [RelayCommand]
    async Task SkipRemaining()
    {
        Step = DoneStep;
        await FinishAsync();
    }

    /// <summary>
    /// Shared ending for every path that reaches the done page; setup is marked complete before the
    /// badge check runs against the database.
    /// </summary>
    async Task FinishAsync()
    {
        await _vault.MarkSetupCompleteAsync();
        await GuideLinkSuggestions.RunBadgeCheckAsync(_database);
    }

    async Task SaveEmailIfEnteredAsync()
    {
        // Nothing is written if all four email fields are blank.
        if (string.IsNullOrWhiteSpace(EmailAddress) && string.IsNullOrWhiteSpace(EmailPassword) && string.IsNullOrWhiteSpace(EmailWebsite)
            && string.IsNullOrWhiteSpace(EmailAccessNotes))
            return;

        // Stored email accounts are matched on the brand's default provider name; a null result
        // creates a new account, otherwise the match is updated.
        var acct = FlowSupport.TryFindMatch(await _database.ListEmailAccountsAsync(),
            e => e.ProviderName, _brand.DefaultEmailProvider);
        if (acct == null)
            await _database.SaveEmailAccountAsync(new EmailAccount
            {
                ProviderName = _brand.DefaultEmailProvider,
                EmailAddress = EmailAddress.Trim(),
                Password = EmailPassword,
                WebsiteUrl = EmailWebsite.Trim(),
                AccessNotes = EmailAccessNotes.Trim()
            });
        else
        {
            // On update only non-blank fields overwrite; entering just a new password, for
            // example, keeps the stored address, website and notes.
            if (!string.IsNullOrWhiteSpace(EmailAddress))
                acct.EmailAddress = EmailAddress.Trim();
            if (!string.IsNullOrWhiteSpace(EmailPassword))
                acct.Password = EmailPassword;
            if (!string.IsNullOrWhiteSpace(EmailWebsite))
                acct.WebsiteUrl = EmailWebsite.Trim();
            if (!string.IsNullOrWhiteSpace(EmailAccessNotes))
                acct.AccessNotes = EmailAccessNotes.Trim();
            await _database.SaveEmailAccountAsync(acct);
        }

        // Runs after either a create or an update, flagging the email portal as ready.
        await _vault.SetEmailPortalDeathReadyAsync(true);
    }

    async Task SaveBankIfEnteredAsync()
    {
        // Only bank name, username or password count as input; an account number, website or notes
        // entered alone are not saved.
        if (string.IsNullOrWhiteSpace(BankName) && string.IsNullOrWhiteSpace(BankUsername)
            && string.IsNullOrWhiteSpace(BankPassword))
            return;

        // Institutions are matched on the typed bank name; a null result means a new record is
        // built from all six fields.
        var inst = FlowSupport.TryFindMatch(await _database.ListInstitutionsAsync(),
            i => i.Name, BankName);
        if (inst == null)
        {
            inst = new FinancialInstitution
            {
                Name = BankName.Trim(),
                AccountNumber = BankAccountNumber.Trim(),
                Username = BankUsername.Trim(),
                Password = BankPassword,
                WebsiteUrl = BankWebsite.Trim(),
                Notes = BankAccessNotes.Trim()
            };
            await _database.SaveInstitutionAsync(inst);
        }
        else
        {
            // Unlike creation, an update never changes the name, and blank fields keep their
            // stored values.
            if (!string.IsNullOrWhiteSpace(BankAccountNumber))
                inst.AccountNumber = BankAccountNumber.Trim();
            if (!string.IsNullOrWhiteSpace(BankUsername))
                inst.Username = BankUsername.Trim();
            if (!string.IsNullOrWhiteSpace(BankPassword))
                inst.Password = BankPassword;
            if (!string.IsNullOrWhiteSpace(BankWebsite))
                inst.WebsiteUrl = BankWebsite.Trim();
            if (!string.IsNullOrWhiteSpace(BankAccessNotes))
                inst.Notes = BankAccessNotes.Trim();
            await _database.SaveInstitutionAsync(inst);
        }
    }

    /// <summary>
    /// The four services are saved one after another and independently; the first argument is the
    /// stored service type, and the brand may supply a provider name for it.
    /// </summary>
    async Task SaveUtilitiesIfEnteredAsync()
    {
        await SaveUtilityIfEnteredAsync("Electricity", _brand.UtilityProvider("Electricity"),
            ElectricAccount, ElectricAccessCode, ElectricWebsite);
        await SaveUtilityIfEnteredAsync("Water & Sewer", _brand.UtilityProvider("Water"),
            WaterAccount, WaterAccessCode, WaterWebsite);
        await SaveUtilityIfEnteredAsync("Gas", _brand.UtilityProvider("Gas"),
            GasAccount, GasAccessCode, GasWebsite);
        await SaveUtilityIfEnteredAsync("Internet & Phone", _brand.UtilityProvider("Internet"),
            InternetAccount, InternetAccessCode, InternetWebsite);
    }

    async Task SaveUtilityIfEnteredAsync(string serviceType, string? provider, string account,
        string accessCode, string website)
    {
        // A service whose account, access code and website are all blank is skipped.
        if (string.IsNullOrWhiteSpace(account) && string.IsNullOrWhiteSpace(accessCode)
            && string.IsNullOrWhiteSpace(website))
            return;

        // When the brand gives no provider (null), the service type is used as the name, both for
        // matching and for a new record's ProviderName; water with no provider, for example, is
        // matched as "Water & Sewer".
        var item = FlowSupport.TryFindMatch(await _database.ListUtilityAccountsAsync(),
            u => u.ProviderName, provider ?? serviceType);
        if (item == null)
        {
            await _database.SaveUtilityAccountAsync(new UtilityAccount
            {
                ServiceType = serviceType,
                ProviderName = provider ?? serviceType,
                AccountNumber = account.Trim(),
                AccessCode = accessCode,
                WebsiteUrl = website.Trim()
            });
            return;
        }

        // A matched record always gets its ServiceType reset, while the other fields change only
        // when non-blank; like the passwords, the access code is stored untrimmed.
        item.ServiceType = serviceType;
        if (!string.IsNullOrWhiteSpace(account))
            item.AccountNumber = account.Trim();
        if (!string.IsNullOrWhiteSpace(accessCode))
            item.AccessCode = accessCode;
        if (!string.IsNullOrWhiteSpace(website))
            item.WebsiteUrl = website.Trim();
        await _database.SaveUtilityAccountAsync(item);
    }
}
