/*
 * Reads and writes the guide database through the shared Connection, and most public methods await
 * InitializeAsync first so tables and seed data exist before any query. Account secrets pass
 * through the SealSecret and OpenSecret delegates on the way in and out. The setup wizard's email,
 * bank and utility records have no tables of their own; they are mapped onto accounts in fixed
 * categories. Guide progress lives in one OnboardingProgress row whose DetailsJson maps step slugs
 * to unlock states. A reset reseeds the data, while a restore closes the connection under _gate,
 * swaps the file and initializes again.
 */
using System.Text.Json;
using DeathNotice.Helpers;
using DeathNotice.Models;
using DeathNotice.Services;

namespace DeathNotice.Data;

/// <summary>The app's own reads and writes over the household-guide database.</summary>
public sealed partial class AppDatabase
{
    /// <summary>
    /// Settings key under which GuideSettings is stored as JSON. Its phone region and unlock hint
    /// are kept under other keys.
    /// </summary>
    private const string GuideSettingsKey = "GuideSettings";
    /// <summary>
    /// The UnlockStatus value that Unlock writes for a step the onboarding path has reached.
    /// </summary>
    private const string OnboardingUnlocked = "unlocked";

    /// <summary>Encrypts an account secret for storage; set by the vault.</summary>
    public Func<string?, string?>? SealSecret { get; set; }

    /// <summary>Decrypts a stored account secret (null when the vault is locked); set by the vault.</summary>
    public Func<string?, string?>? OpenSecret { get; set; }

    /// <summary>True within InitializeAsync, whose own settings reads must not wait for it.</summary>
    private static readonly AsyncLocal<bool> InsideInitialization = new();

    /// <summary>
    /// Because the flag is AsyncLocal, a value set in one async flow is seen by the calls that flow
    /// awaits, and not by other flows running alongside.
    /// </summary>
    private Task WhenInitializedAsync() => InsideInitialization.Value ? Task.CompletedTask : InitializeAsync();

    /// <summary>
    /// Fills the plain secret fields from their encrypted columns. When there is no OpenSecret
    /// delegate, or it returns null, each field becomes an empty string rather than null. Null
    /// input comes back as null, which GetAccountsAsync then drops with OfType.
    /// </summary>
    private AccountEntry? OpenSecrets(AccountEntry? entry)
    {
        if (entry is not null)
        {
            entry.Username = OpenSecret?.Invoke(entry.UsernameEncrypted) ?? "";
            entry.Password = OpenSecret?.Invoke(entry.PasswordEncrypted) ?? "";
            entry.AccountNumber = OpenSecret?.Invoke(entry.AccountNumberEncrypted) ?? "";
        }
        return entry;
    }

    // ---- Accounts ------------------------------------------------------------

    public async Task<List<AccountEntry>> GetAccountsAsync()
    {
        await InitializeAsync();
        var all = await Connection.Table<AccountEntry>().ToListAsync();
        return all.Select(OpenSecrets).OfType<AccountEntry>().ToList();
    }

    /// <summary>Saves an account with its secrets encrypted and its CategoryId in step with its Category name.</summary>
    public async Task SaveAccountAsync(AccountEntry entry)
    {
        await InitializeAsync();
        // The plain fields are sealed into their encrypted columns on every save. With no
        // SealSecret delegate, each encrypted column is stored empty.
        entry.UsernameEncrypted = SealSecret?.Invoke(entry.Username) ?? "";
        entry.PasswordEncrypted = SealSecret?.Invoke(entry.Password) ?? "";
        entry.AccountNumberEncrypted = SealSecret?.Invoke(entry.AccountNumber) ?? "";
        var categories = await GetAccountCategoriesAsync();
        // The category is matched by name, ignoring case. For example, "banking" finds a "Banking"
        // row and takes its Id. A name with no matching row sets CategoryId to 0 and creates
        // nothing; SaveCategoryIfNewAsync is the method that adds categories.
        entry.CategoryId = categories.FirstOrDefault(c => string.Equals(c.Name, entry.Category, StringComparison.OrdinalIgnoreCase))?.Id ?? 0;
        // Stored as an ISO 8601 round-trip string in local time, including its offset.
        entry.UpdatedAt = DateTime.Now.ToString("o");
        await SaveAccountEntryAsync(entry);
    }

    /// <summary>
    /// Adds a category only when no existing one has the same name, ignoring case. The new one
    /// takes the current count as its SortOrder, so it sorts last when the existing orders run from
    /// 0 to n-1.
    /// </summary>
    public async Task SaveCategoryIfNewAsync(string categoryName)
    {
        var categories = await GetAccountCategoriesAsync();
        if (!categories.Any(c => string.Equals(c.Name, categoryName, StringComparison.OrdinalIgnoreCase)))
            await SaveAccountCategoryAsync(new AccountCategory { Name = categoryName, SortOrder = categories.Count });
    }

    public async Task UpdateAccountIconAsync(int accountId, string iconPath)
    {
        await InitializeAsync();
        // Updates one column in SQL, leaving the rest of the row, including its encrypted secrets,
        // as stored. nameof ties the column names to the property names, and both values are
        // passed as parameters.
        await Connection.ExecuteAsync($"UPDATE Accounts SET {nameof(AccountEntry.IconPath)} = ? WHERE {nameof(AccountEntry.Id)} = ?", iconPath, accountId);
    }

    // ---- Setup wizard accounts (stored as accounts in the matching default category) ----

    public async Task<IEnumerable<EmailAccount>> ListEmailAccountsAsync()
        => (await AccountsInAsync(AccountCategories.EmailAndDigital)).Select(e => new EmailAccount
        {
            Id = e.Id, ProviderName = e.Title, EmailAddress = e.Username, Password = e.Password, WebsiteUrl = e.WebsiteUrl, AccessNotes = e.Notes
        });

    /// <summary>
    /// The wizard record becomes an AccountEntry in the email category: ProviderName goes to Title,
    /// EmailAddress to Username and AccessNotes to Notes. ListEmailAccountsAsync reads it back
    /// through the reverse mapping.
    /// </summary>
    public Task SaveEmailAccountAsync(EmailAccount a)
        => SaveAccountAsync(new AccountEntry
        {
            Id = a.Id, Title = a.ProviderName, Category = AccountCategories.EmailAndDigital, Username = a.EmailAddress, Password = a.Password, WebsiteUrl = a.WebsiteUrl, Notes = a.AccessNotes
        });

    public async Task<IEnumerable<FinancialInstitution>> ListInstitutionsAsync()
        => (await AccountsInAsync(AccountCategories.Banking)).Select(e => new FinancialInstitution
        {
            Id = e.Id, Name = e.Title, AccountNumber = e.AccountNumber, Username = e.Username, Password = e.Password, WebsiteUrl = e.WebsiteUrl, Notes = e.Notes
        });

    /// <summary>
    /// Same pattern for banks: Name goes to Title, and the account number, username and password
    /// are sealed like those of any other account.
    /// </summary>
    public Task SaveInstitutionAsync(FinancialInstitution i)
        => SaveAccountAsync(new AccountEntry
        {
            Id = i.Id, Title = i.Name, Category = AccountCategories.Banking, AccountNumber = i.AccountNumber, Username = i.Username, Password = i.Password, WebsiteUrl = i.WebsiteUrl, Notes = i.Notes
        });

    public async Task<IEnumerable<UtilityAccount>> ListUtilityAccountsAsync()
        => (await AccountsInAsync(AccountCategories.Bills)).Select(e => new UtilityAccount
        {
            Id = e.Id, ServiceType = e.Notes, ProviderName = e.Title, AccountNumber = e.AccountNumber, AccessCode = e.Password, WebsiteUrl = e.WebsiteUrl
        });

    /// <summary>
    /// Mirrors ListUtilityAccountsAsync: ServiceType is kept in Notes and AccessCode in Password,
    /// so the access code is encrypted like other passwords.
    /// </summary>
    public Task SaveUtilityAccountAsync(UtilityAccount u)
        => SaveAccountAsync(new AccountEntry
        {
            Id = u.Id, Title = u.ProviderName, Category = AccountCategories.Bills, AccountNumber = u.AccountNumber, Password = u.AccessCode, WebsiteUrl = u.WebsiteUrl, Notes = u.ServiceType
        });

    /// <summary>
    /// Decrypts every account and then filters in memory, comparing the category name exactly with
    /// case counted.
    /// </summary>
    private async Task<IEnumerable<AccountEntry>> AccountsInAsync(string category)
        => (await GetAccountsAsync()).Where(e => e.Category == category);

    // ---- Contacts ------------------------------------------------------------

    public async Task<List<PersonContact>> GetContactsAsync()
    {
        await InitializeAsync();
        var all = await Connection.Table<PersonContact>().ToListAsync();
        return all.OrderBy(c => c.SortOrder).ThenBy(c => c.Name).ToList();
    }

    public async Task<PersonContact?> GetContactAsync(int id)
    {
        await InitializeAsync();
        return await Connection.Table<PersonContact>().FirstOrDefaultAsync(c => c.Id == id);
    }

    public async Task SaveContactAsync(PersonContact contact)
    {
        await InitializeAsync();
        // An Id of 0 marks a contact not yet stored, so it is inserted and SQLite assigns its Id.
        // Any other Id updates the row with that key.
        if (contact.Id == 0) await Connection.InsertAsync(contact);
        else await Connection.UpdateAsync(contact);
    }

    public async Task DeleteContactAsync(int id)
    {
        await InitializeAsync();
        await Connection.DeleteAsync<PersonContact>(id);
    }

    public async Task<ApplicationSetting> GetApplicationSettingAsync()
    {
        await InitializeAsync();
        // Only the phone region is read into the setting, and it may be null when nothing is
        // stored under that key.
        return new ApplicationSetting { DefaultPhoneRegionCode = await GetSettingAsync(AppSettings.PhoneCountryCode) };
    }

    // ---- Documents -----------------------------------------------------------

    public async Task<List<GuideDocument>> LoadGuideDocumentsAsync()
    {
        await InitializeAsync();
        var all = await Connection.Table<GuideDocument>().ToListAsync();
        // Rows without a Title get their DisplayTitle in memory only, so the sort by Title has a
        // value. Nothing is written back.
        foreach (var d in all.Where(d => string.IsNullOrWhiteSpace(d.Title)))
            d.Title = d.DisplayTitle;
        // Inactive documents are dropped here, so GetGuideDocumentAsync cannot find them either.
        return all.Where(d => d.Active).OrderBy(d => d.SortOrder).ThenBy(d => d.Title).ToList();
    }

    public async Task<GuideDocument?> GetGuideDocumentAsync(int id)
        => (await LoadGuideDocumentsAsync()).FirstOrDefault(d => d.Id == id);

    public async Task SaveGuideDocumentAsync(GuideDocument document)
    {
        await InitializeAsync();
        document.UpdatedAt = DateTime.Now.ToString("o");
        if (document.Id == 0) await Connection.InsertAsync(document);
        else await Connection.UpdateAsync(document);
    }

    public async Task DeleteGuideDocumentAsync(GuideDocument document)
    {
        await InitializeAsync();
        await Connection.DeleteAsync<GuideDocument>(document.Id);
    }

    /// <summary>
    /// Rebuilds the packaged part of the document index. First it deletes the rows whose SourceType
    /// is not 'user', so user-added documents survive. It then inserts each active seed row whose
    /// file exists under the guide folder, and rows with a missing file are skipped. The numeric
    /// columns go through int.Parse and throw FormatException on text that is not a whole number.
    /// An empty item_id or sort_order becomes 0.
    /// </summary>
    private async Task ReplaceGuideDocumentIndexAsync(IReadOnlyList<SeedRow> rows)
    {
        await Connection.ExecuteAsync($"DELETE FROM Documents WHERE {nameof(GuideDocument.SourceType)} <> 'user'");
        foreach (var row in rows.Where(r => r.Active))
        {
            // Seed paths are relative to the guide files folder. Path.Combine returns the seed
            // path alone when that path is rooted.
            var filePath = Path.Combine(GuidePaths.GuideFilesFolder, row.Get("file_path"));
            if (!File.Exists(filePath)) continue;
            // The extracted text is used only when the row has no body_markdown. WordCount always
            // counts the file's own text, even when the row's body replaces it. An empty
            // display_title falls back to the file name without its extension, so "docs/will.md"
            // gives "will".
            var content = GuideContentBuilder.Extract(filePath);
            await Connection.InsertAsync(new GuideDocument
            {
                CategoryId = int.Parse(row.Get("category_id")),
                ItemId = row.Get("item_id").Length > 0 ? int.Parse(row.Get("item_id")) : 0,
                DisplayTitle = row.Get("display_title", Path.GetFileNameWithoutExtension(filePath)),
                FilePath = filePath,
                FileExtension = GuideAttachmentClassification.NormalizeExtension(row.Get("file_extension", Path.GetExtension(filePath))),
                SourceType = row.Get("source_type"),
                IsImportant = row.Get("is_important") == "1",
                SortOrder = int.Parse(row.Get("sort_order", "0")),
                UpdatedAt = row.Get("updated_at", SeedData.ImportStamp),
                BodyMarkdown = row.Get("body_markdown", content.BodyMarkdown),
                WordCount = content.WordCount
            });
        }
    }

    // ---- Guide steps and progress -------------------------------------------

    public async Task<GuideStep> GetStepAsync(int id)
    {
        await InitializeAsync();
        // An unknown Id, such as 0, yields a fresh GuideStep instead of null, so callers always
        // get an object.
        return await Connection.Table<GuideStep>().FirstOrDefaultAsync(s => s.Id == id) ?? new GuideStep();
    }

    public async Task<List<GuideStep>> GetUserGuideStepsAsync(int userId)
    {
        await InitializeAsync();
        var all = await Connection.Table<GuideStep>().ToListAsync();
        // Returns only the given user's active steps, ordered by SortOrder and then by Id so that
        // steps with equal orders keep a fixed sequence.
        return all.Where(s => s.Active && s.UserId == userId).OrderBy(s => s.SortOrder).ThenBy(s => s.Id).ToList();
    }

    /// <summary>
    /// Takes the household's steps, then keeps those that have a slug in the given language. The
    /// language is compared ignoring case, so "EN" matches "en".
    /// </summary>
    public async Task<List<GuideStep>> GetGuideStepsAsync(string languageCode)
        => (await GetUserGuideStepsAsync(GuideUserConstants.StepUserId))
            .Where(s => !string.IsNullOrEmpty(s.Slug) && string.Equals(s.Language, languageCode, StringComparison.OrdinalIgnoreCase)).ToList();

    /// <summary>
    /// Language is not checked here, so a slug completed in any language counts.
    /// </summary>
    public async Task<IEnumerable<string>> GetCompletedGuideSlugsAsync()
        => (await GetUserGuideStepsAsync(GuideUserConstants.StepUserId)).Where(s => s.IsCompleted && !string.IsNullOrEmpty(s.Slug)).Select(s => s.Slug);

    /// <summary>The onboarding row; a new one has the first guide step unlocked.</summary>
    public async Task<OnboardingProgress> GetNextStepForOnboardingAsync()
    {
        // Only the first onboarding row is used. A new row is created and stored only when the
        // table is empty.
        var row = (await GetOnboardingProgressAsync()).FirstOrDefault();
        if (row is not null) return row;
        // Takes the first English step, or none when there are no steps. With none, the new row
        // keeps an empty Title.
        var first = (await GetGuideStepsAsync("en")).FirstOrDefault();
        row = new OnboardingProgress();
        Unlock(row, first);
        // The insert fills in the row's auto-increment Id. Because of that, the later
        // InsertOrReplaceAsync in SaveGuideProgressAsync replaces this row instead of adding
        // another.
        await Connection.InsertAsync(row);
        return row;
    }

    public async Task<IEnumerable<OnboardingProgress>> GetOnboardingProgressAsync()
    {
        await InitializeAsync();
        return await Connection.Table<OnboardingProgress>().ToListAsync();
    }

    public async Task SaveOnboardingProgressAsync(OnboardingProgress progress)
    {
        await InitializeAsync();
        await Connection.InsertOrReplaceAsync(progress);
    }

    /// <summary>Marks the completed step done and unlocks the next one in the onboarding row.</summary>
    public async Task SaveGuideProgressAsync(string completedSlug, int completedStepId, string nextSlug, int nextStepId)
    {
        // The steps run in order: mark the finished step done, fetch or create the onboarding row,
        // unlock the next step, then store the row. Steps are looked up by Id.
        var done = await GetStepAsync(completedStepId);
        done.IsCompleted = true;
        await SaveStepAsync(done);
        var row = await GetNextStepForOnboardingAsync();
        // When the next Id equals the completed one, there is nothing further to unlock. Null is
        // passed, and only the existing map is rewritten, for example when the last step names
        // itself as next.
        Unlock(row, nextStepId == completedStepId ? null : await GetStepAsync(nextStepId));
        await SaveOnboardingProgressAsync(row);
    }

    private static void Unlock(OnboardingProgress row, GuideStep? step)
    {
        // Existing unlock states are kept. A blank DetailsJson starts an empty map whose keys are
        // compared ignoring case, like the map ReadMap returns.
        var map = GuideStepDetailsHelper.ReadMap(row.DetailsJson) ?? new Dictionary<string, GuideStepDetails>(StringComparer.OrdinalIgnoreCase);
        // Only a step with a non-empty slug is unlocked and becomes the row's Title. A null step,
        // or one without a slug, leaves both as they were.
        if (step?.Slug is { Length: > 0 } slug)
        {
            map[slug] = new GuideStepDetails { UnlockStatus = OnboardingUnlocked };
            row.Title = step.Title;
        }
        // The map is serialized every time, so even with nothing unlocked the row holds "{}"
        // rather than an empty string.
        row.DetailsJson = JsonSerializer.Serialize(map);
    }

    /// <summary>The household's primary contact person, if one is on file.</summary>
    public async Task<Person?> GetPrimaryDirectoryListingsAsync()
    {
        await InitializeAsync();
        var people = await Connection.Table<Person>().ToListAsync();
        // Returns the first active person marked as preferred contact, in table order, or null
        // when there is none.
        return people.FirstOrDefault(p => p.Active && p.PreferredContact);
    }

    /// <summary>
    /// Account categories are compared ignoring case, and every account is decrypted along the way.
    /// </summary>
    public async Task<bool> HasAnyAccountListingAsync(IEnumerable<string> categories)
        => (await GetAccountsAsync()).Any(a => categories.Contains(a.Category, StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// Document and contact checks go through guide section names, not account categories. The
    /// names become section Ids, and any active document in those sections counts.
    /// </summary>
    public async Task<bool> HasAnyDocumentListingAsync(IEnumerable<string> categories)
    {
        var sections = await SectionIdsAsync(categories);
        return (await LoadGuideDocumentsAsync()).Any(d => sections.Contains(d.CategoryId));
    }

    public async Task<bool> HasAnyContactListingAsync(IEnumerable<string> categories)
    {
        var sections = await SectionIdsAsync(categories);
        // SectionIdsAsync has already awaited InitializeAsync, so the connection is ready for this
        // read. Only active links count.
        return (await Connection.Table<PersonLink>().ToListAsync()).Any(l => l.Active && sections.Contains(l.CategoryId));
    }

    /// <summary>Ids of the guide sections (categories.csv) with the given names.</summary>
    private async Task<HashSet<int>> SectionIdsAsync(IEnumerable<string> names)
    {
        await InitializeAsync();
        return (await Connection.Table<Category>().ToListAsync()).Where(c => names.Contains(c.Name, StringComparer.OrdinalIgnoreCase)).Select(c => c.Id).ToHashSet();
    }

    public async Task<int> GetTotalTableCountAsync()
    {
        await InitializeAsync();
        // Sums the row counts of five tables: people, guide steps, documents, accounts and
        // contacts. Inactive rows are included, and other tables are not counted.
        return await Connection.Table<Person>().CountAsync() + await Connection.Table<GuideStep>().CountAsync()
            + await Connection.Table<GuideDocument>().CountAsync() + await Connection.Table<AccountEntry>().CountAsync()
            + await Connection.Table<PersonContact>().CountAsync();
    }

    // ---- Settings --------------------------------------------------------------

    public async Task<GuideSettings> GetSettingsAsync()
    {
        await InitializeAsync();
        var json = await GetSettingAsync(GuideSettingsKey);
        // When no JSON is stored, or the JSON deserializes to null, default settings are used.
        // Malformed JSON throws JsonException.
        var settings = json is null ? new GuideSettings() : JsonSerializer.Deserialize<GuideSettings>(json) ?? new GuideSettings();
        // These two are JsonIgnore on GuideSettings and are loaded from their own keys on each
        // read, so SaveSettingsAsync does not store them.
        settings.PhoneRegionCode = await GetSettingAsync(AppSettings.PhoneCountryCode);
        settings.UnlockHint = await GetSettingAsync(VaultSettingsKeys.UnlockCodeHint) ?? "";
        return settings;
    }

    public async Task SaveSettingsAsync(GuideSettings settings)
    {
        await InitializeAsync();
        await SetSettingAsync(GuideSettingsKey, JsonSerializer.Serialize(settings));
    }

    public async Task<string?> GetActiveAppBrandDisplayNameAsync()
    {
        await InitializeAsync();
        return await GetSettingAsync(AppSettings.AppShortName);
    }

    // ---- Whole database --------------------------------------------------------

    /// <summary>Erases the household's records and brings the packaged guide back as on a first start.</summary>
    public async Task ResetDatabaseAsync()
    {
        // Only account, account category, contact and onboarding rows are deleted here. The CSV
        // seed is then imported, and the default account categories are inserted last to refill
        // the emptied category table.
        await InitializeAsync();
        await Connection.DeleteAllAsync<AccountEntry>();
        await Connection.DeleteAllAsync<AccountCategory>();
        await Connection.DeleteAllAsync<PersonContact>();
        await Connection.DeleteAllAsync<OnboardingProgress>();
        await ImportCsvSeedAsync();
        await InsertDefaultAccountCategoriesAsync();
    }

    /// <summary>The default account categories a new database starts with.</summary>
    private Task InsertDefaultAccountCategoriesAsync()
        => Connection.InsertAllAsync(AccountCategories.Defaults.Select((name, i) => new AccountCategory { Name = name, SortOrder = i, IsDefault = true }));

    /// <summary>Writes a consistent copy of the live database to <paramref name="path"/>.</summary>
    public async Task CopyToAsync(string path)
    {
        await InitializeAsync();
        // SQLite's VACUUM INTO fails when the target file already exists, so any old copy is
        // deleted first.
        if (File.Exists(path)) File.Delete(path);
        // VACUUM INTO writes a compacted, transactionally consistent copy while the live database
        // stays open. The target path is passed as a bound parameter.
        await Connection.ExecuteAsync("VACUUM INTO ?", path);
    }

    /// <summary>Replaces the live database with the database file at <paramref name="path"/> and opens it.</summary>
    public async Task ReplaceWithAsync(string path)
    {
        await InitializeAsync();
        // Work that waits on _gate cannot start until the file swap below is complete.
        await _gate.WaitAsync();
        try
        {
            // Copied beside the live database first, so a file that cannot be read leaves the live data in place.
            var restored = GuidePaths.DatabasePath + ".restore";
            File.Copy(path, restored, overwrite: true);
            // The connection is closed and dropped, and the initialized flag is cleared, before
            // the live files are deleted. That way the next InitializeAsync opens a new connection
            // on the restored file instead of reusing the old one.
            await Connection.CloseAsync();
            _connection = null;
            _initialized = false;
            PackagedDataImport.DeleteLiveDatabaseFiles();
            File.Move(restored, GuidePaths.DatabasePath, overwrite: true);
        }
        finally
        {
            _gate.Release();
        }
        // Reopens and initializes over the restored file, now that _initialized is false.
        await InitializeAsync();
    }
}

/// <summary>The setup wizard's email account, kept as an account in "Email &amp; digital".</summary>
public sealed class EmailAccount
{
    /// <summary>
    /// Carries the Id of the account row it maps to, so saving with it targets that row.
    /// </summary>
    public int Id { get; set; }
    public string ProviderName { get; set; } = "";
    public string EmailAddress { get; set; } = "";
    public string Password { get; set; } = "";
    public string WebsiteUrl { get; set; } = "";
    public string AccessNotes { get; set; } = "";
}

/// <summary>The setup wizard's bank, kept as an account in "Banking".</summary>
public sealed class FinancialInstitution
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string AccountNumber { get; set; } = "";
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public string WebsiteUrl { get; set; } = "";
    public string Notes { get; set; } = "";
}

/// <summary>The setup wizard's utility, kept as an account in "Bills".</summary>
public sealed class UtilityAccount
{
    public int Id { get; set; }
    /// <summary>
    /// Stored in the account's Notes, so it reads back from there.
    /// </summary>
    public string ServiceType { get; set; } = "";
    public string ProviderName { get; set; } = "";
    public string AccountNumber { get; set; } = "";
    /// <summary>
    /// Stored as the account's password, so it is sealed with the other secrets.
    /// </summary>
    public string AccessCode { get; set; } = "";
    public string WebsiteUrl { get; set; } = "";
}
