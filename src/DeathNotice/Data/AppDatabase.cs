/*
 * Keeps the app's SQLite store and fills it on first run. InitializeAsync opens the connection,
 * creates the tables and refreshes guide files for an older stored seed version. If no seed stamp
 * is stored, it then either swaps in the packaged database file after probing it or rebuilds the
 * content tables from packaged CSV files, and it finally makes sure account categories exist. All
 * reads and writes go through the one connection in _connection, which the snapshot swap closes
 * and reopens. The account methods and the read queries call InitializeAsync first, while the
 * settings methods go through WhenInitializedAsync.
 */
using System.Runtime.InteropServices;
using System.IO.Compression;
using SQLite;
using DeathNotice.Models;
using DeathNotice.Services;

namespace DeathNotice.Data;

/// <summary>
/// Offline store + bundled-seed importer, tuned to arrive FULLY populated on first launch:
/// - If it can, a bundled full-DB snapshot is dropped in and simply opened (near-instant)
/// - Otherwise it imports the person/person_link/category/item CSVs plus every shipped guide file.
/// A stored seed version lets the app bring in guide files when a newer build ships new seed data.
/// Either way, every app build is self-contained and does not depend on having new GitHub assets yet.
/// </summary>
public sealed partial class AppDatabase
{
    /// <summary>
    /// Null until InitializeAsync opens it; replaced when the packaged snapshot is swapped in.
    /// </summary>
    private SQLiteAsyncConnection? _connection;
    /// <summary>
    /// Single-slot lock, so only one caller runs initialization at a time.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private bool _initialized;
    /// <summary>
    /// Throws instead of returning null, so any use before InitializeAsync fails with a clear
    /// message.
    /// </summary>
    private SQLiteAsyncConnection Connection => _connection ?? throw new InvalidOperationException("Database was not initialized before use.");

    public async Task InitializeAsync()
    {
        // Fast path that skips the lock once initialization has finished.
        if (_initialized)
        {
            return;
        }

        await _gate.WaitAsync();
        try
        {
            // Re-checked under the lock: a caller that waited while another finished must not run
            // initialization a second time.
            if (_initialized)
            {
                return;
            }

            InsideInitialization.Value = true;
            Directory.CreateDirectory(Path.GetDirectoryName(GuidePaths.DatabasePath)!);
            _connection = new SQLiteAsyncConnection(GuidePaths.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);
            await Connection.ExecuteScalarAsync<string>("PRAGMA journal_mode=WAL");
            // Tables are created before migration and seeding, which both query and clear them;
            // CreateTableAsync leaves existing tables and their rows in place.
            await Connection.CreateTableAsync<PersonListItem>();
            await Connection.CreateTableAsync<PersonLink>();
            await Connection.CreateTableAsync<Category>();
            await Connection.CreateTableAsync<GuideItem>();
            await Connection.CreateTableAsync<GuideStep>();
            await Connection.CreateTableAsync<GuideDocument>();
            await Connection.CreateTableAsync<AppSetting>();
            await Connection.CreateTableAsync<AccountCategory>();
            await Connection.CreateTableAsync<AccountEntry>();
            await Connection.CreateTableAsync<GuideFileLink>();
            await Connection.CreateTableAsync<OnboardingProgress>();
            await Connection.CreateTableAsync<PersonContact>();
            var manifestPath = Path.Combine(FileSystem.AppDataDirectory, GuidePaths.ManifestFileName);
            // A files.txt found in the app data root is also copied into the guide files folder,
            // replacing any copy already there.
            if (File.Exists(manifestPath))
            {
                File.Copy(manifestPath, Path.Combine(GuidePaths.GuideFilesFolder, GuidePaths.ManifestFileName), true);
            }
            // Acts only on installs that stored an older seed version; a fresh install has none
            // and goes on to seeding below.
            await MigrateGuideDocumentsAsync();

            // Both seed paths write the seed stamp near their end, so a run that fails before then
            // leaves it unset and seeding is tried again on the next initialization.
            if (await GetSettingAsync(AppSettings.SeedStamp) is null)
            {
                // The packaged database is used when it passes the probe; otherwise the content
                // tables are rebuilt from CSV.
                if (await DatabaseSnapshotAvailableAsync())
                {
                    await ConnectToBundledSnapshotAsync();
                }
                else
                {
                    await ImportCsvSeedAsync();
                }
            }
            // Checked on every initialization, so if all account categories were removed the
            // defaults return the next time the app initializes.
            if (await Connection.Table<AccountCategory>().CountAsync() == 0)
            {
                await InsertDefaultAccountCategoriesAsync();
            }

            // Set only after every step succeeds; an exception skips it and releases the lock, and
            // a later call tries again.
            _initialized = true;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Quick sanity check before swapping in the packaged snapshot. In a debugger, a device deployment
    /// can carry a stale APK that still has an old package id; SQLite would then cheerfully connect to
    /// whatever is bundled and the app would render blank. Require known tables and rows before reuse.
    /// </summary>
    private async Task<bool> DatabaseSnapshotAvailableAsync()
    {
        // Probed from a side copy, so the live database file is untouched whether or not the check
        // passes.
        var probePath = GuidePaths.DatabasePath + ".probe";
        try
        {
            await using (var source = await FileSystem.OpenAppPackageFileAsync("household-guide.db3"))
            await using (var destination = File.Create(probePath))
            {
                await source.CopyToAsync(destination);
            }
        }
        catch (FileNotFoundException)
        {
            // No packaged database in this build.
            return false;
        }

        var probe = new SQLiteAsyncConnection(probePath, SQLiteOpenFlags.ReadOnly);
        try
        {
            // Passes only when the copy has at least 5 people and at least one account category,
            // no document has an empty BodyMarkdown, and its guide documents agree with files.txt.
            return await probe.Table<PersonListItem>().CountAsync() >= 5 &&
                await probe.Table<AccountCategory>().CountAsync() >= 1 &&
                await probe.ExecuteScalarAsync<int>(
                    $"SELECT COUNT(*) FROM Documents WHERE {nameof(GuideDocument.BodyMarkdown)} = ''") == 0 &&
                await SnapshotManifestMatchesAsync(probe);
        }
        catch (SQLiteException)
        {
            // A copy that lacks one of these tables, or is not a readable database, counts as
            // unavailable.
            return false;
        }
        finally
        {
            // Runs on every outcome: the probe connection is closed before its file is deleted.
            await probe.CloseAsync();
            File.Delete(probePath);
        }
    }

    /// <summary>
    /// Inserts in chunks of 200 rows, each chunk in its own transaction. For 450 rows that is three
    /// commits of 200, 200 and 50, and a failure in a later chunk leaves the earlier chunks stored.
    /// </summary>
    private async Task InsertBatchedAsync<T>(IReadOnlyList<T> rows)
    {
        for (var i = 0; i < rows.Count; i += 200)
        {
            await Connection.InsertAllAsync(rows.Skip(i).Take(200).ToList(), runInTransaction: true);
        }
    }

    private async Task ConnectToBundledSnapshotAsync()
    {
        // Empties the guide files folder and removes leftover probe and temporary database copies
        // before the seed files are laid down again.
        CleanStaleImports();
        CopySeedFiles();
        var dest = GuidePaths.DatabasePath;
        // Copied under a temporary name first, so a partial copy never replaces the database file.
        var tmp = dest + ".seed";
        await using (var src = await FileSystem.OpenAppPackageFileAsync("household-guide.db3"))
        await using (var fs = File.Create(tmp))
        {
            await src.CopyToAsync(fs);
        }
        // The open connection is closed before its file is overwritten, and _connection is then
        // rebuilt on the new file.
        await Connection.CloseAsync();
        File.Move(tmp, dest, overwrite: true);
        _connection = new SQLiteAsyncConnection(dest, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);
        await Connection.ExecuteScalarAsync<string>("PRAGMA journal_mode=WAL");
        // Stamped after the new connection exists, so the stamp lands in the swapped-in database.
        await SetSettingAsync(AppSettings.SeedStamp, SeedData.ImportStamp);
    }

    /// <summary>
    /// Rebuilds the content tables from the packaged CSV files. Every file is read before any table
    /// is cleared. Rows marked inactive are skipped throughout, and optional columns take the
    /// defaults passed to Get.
    /// </summary>
    private async Task ImportCsvSeedAsync()
    {
        var people = SeedCsvReader.Read(await OpenCsvAsync("people.csv"));
        var links = SeedCsvReader.Read(await OpenCsvAsync("person_links.csv"));
        var categories = SeedCsvReader.Read(await OpenCsvAsync("categories.csv"));
        var items = SeedCsvReader.Read(await OpenCsvAsync("items.csv"));
        var steps = SeedCsvReader.Read(await OpenCsvAsync("guide_steps.csv"));
        var documents = SeedCsvReader.Read(await OpenCsvAsync("guide_documents.csv"));
        await DeleteAllAsync<PersonListItem>();
        await DeleteAllAsync<PersonLink>();
        await DeleteAllAsync<Category>();
        await DeleteAllAsync<GuideItem>();
        await DeleteAllAsync<GuideStep>();
        await DeleteAllAsync<GuideDocument>();
        // Settings are cleared as well, so values from an earlier seed are replaced by those
        // written at the end of this method.
        await DeleteAllAsync<AppSetting>();
        CopySeedFiles();
        var catRows = new List<Category>();
        foreach (var r in categories.Where(r => r.Active))
        {
            catRows.Add(new Category { Id = int.Parse(r.Get("category_id")), Name = r.Get("name"), Details = r.Get("details"), FolderName = r.Get("folder_name"), VisibilityScope = r.Get("visibility_scope", SeedData.ScopeMine), SortOrder = int.Parse(r.Get("sort_order", "0")), Active = true, UpdatedAt = r.Get("updated_at", SeedData.ImportStamp) });
        }
        await InsertBatchedAsync(catRows);
        var itemRows = new List<GuideItem>();
        foreach (var r in items.Where(r => r.Active))
        {
            itemRows.Add(new GuideItem { Id = int.Parse(r.Get("item_id")), CategoryId = int.Parse(r.Get("category_id")), Name = r.Get("name"), Details = r.Get("details"), Location = r.Get("expected_filename"), FolderName = r.Get("folder_name"), StepsSummary = r.Get("steps_summary"), SortOrder = int.Parse(r.Get("sort_order", "0")), Active = true, UpdatedAt = r.Get("updated_at", SeedData.ImportStamp) });
        }
        await InsertBatchedAsync(itemRows);
        // The first active person flagged preferred_contact = 1 supplies the preferred phone; ??=
        // keeps later flagged people from replacing it. The phone column is read with the mobile
        // column passed as its fallback.
        string? preferredPhone = null;
        foreach (var r in people.Where(r => r.Active))
        {
            var phone = r.Get("phone", r.Get("mobile"));
            if (int.Parse(r.Get("preferred_contact")) == 1)
            {
                preferredPhone ??= phone;
            }
        }
        var personRows = new List<Person>();
        var stepRows = new List<GuideStep>();
        var documentRows = new List<GuideDocument>();
        var linkRows = new List<PersonLink>();
        foreach (var r in people.Where(r => r.Active))
        {
            var pid = int.Parse(r.Get("person_id"));
            personRows.Add(new Person { Id = pid, FullName = r.Get("full_name"), DisplayName = r.Get("preferred_name", r.Get("full_name")), Phone = r.Get("phone", r.Get("mobile")), Relationship = r.Get("relationship"), PreferredContact = int.Parse(r.Get("preferred_contact")) == 1, Notes = r.Get("notes"), UpdatedAt = r.Get("updated_at", SeedData.ImportStamp) });
        }
        foreach (var r in links.Where(l => l.Active))
        {
            // An empty item_id becomes 0, meaning the link covers the whole category rather than
            // one item; notify_allowed defaults to 1.
            linkRows.Add(new PersonLink { Id = int.Parse(r.Get("link_id")), PersonId = int.Parse(r.Get("person_id")), CategoryId = int.Parse(r.Get("category_id")), ItemId = r.Get("item_id").Length > 0 ? int.Parse(r.Get("item_id")) : 0, RoleLabel = r.Get("role_label"), NotifyAllowed = int.Parse(r.Get("notify_allowed", "1")) == 1, Notes = r.Get("notes"), Active = true, UpdatedAt = r.Get("updated_at", SeedData.ImportStamp) });
        }
        foreach (var r in steps.Where(l => l.Active))
        {
            stepRows.Add(new GuideStep { Id = int.Parse(r.Get("step_id")), ItemId = int.Parse(r.Get("item_id")), SortOrder = int.Parse(r.Get("step_order", "0")), Title = r.Get("title"), Body = r.Get("instruction"), Slug = r.Get("slug"), Language = r.Get("language", "en"), Warning = r.Get("warning"), Active = true, UpdatedAt = r.Get("updated_at", SeedData.ImportStamp) });
        }
        foreach (var row in documents.Where(document => document.Active))
        {
            // file_path is relative to the guide files folder, and a document whose file was not
            // copied is skipped rather than indexed.
            var filePath = Path.Combine(GuidePaths.GuideFilesFolder, row.Get("file_path"));
            if (!File.Exists(filePath))
            {
                continue;
            }

            var extension = GuideAttachmentClassification.NormalizeExtension(row.Get("file_extension", Path.GetExtension(filePath)));
            // A non-blank body_markdown column wins over the extracted text, but WordCount always
            // comes from the extraction.
            var content = GuideContentBuilder.Extract(filePath);
            documentRows.Add(new GuideDocument
            {
                Id = int.Parse(row.Get("guide_document_id")),
                CategoryId = int.Parse(row.Get("category_id")),
                ItemId = row.Get("item_id").Length > 0 ? int.Parse(row.Get("item_id")) : 0,
                DisplayTitle = row.Get("display_title", Path.GetFileNameWithoutExtension(filePath)),
                FilePath = filePath,
                FileExtension = extension,
                SourceType = row.Get("source_type"),
                IsImportant = int.Parse(row.Get("is_important", "0")) == 1,
                SortOrder = int.Parse(row.Get("sort_order", "0")),
                Active = true,
                UpdatedAt = row.Get("updated_at", SeedData.ImportStamp),
                BodyMarkdown = string.IsNullOrWhiteSpace(row.Get("body_markdown"))
                    ? content.BodyMarkdown
                    : row.Get("body_markdown"),
                WordCount = content.WordCount
            });
        }
        await InsertBatchedAsync(personRows);
        await InsertBatchedAsync(stepRows);
        await InsertBatchedAsync(documentRows);
        await InsertBatchedAsync(linkRows);
        // Stores fixed app names, the phone region and contact defaults. The preferred phone falls
        // back to a fixed number when no active person is flagged.
        await SetSettingAsync(AppSettings.AppFullName, "Maple Grove Household Guide");
        await SetSettingAsync(AppSettings.AppShortName, "Maple Grove Guide");
        await SetSettingAsync(AppSettings.PhoneCountryCode, PhoneRegions.UnitedStates);
        // Chosen in Settings — defaults to the primary family contact.
        await SetSettingAsync(AppSettings.ChosenContactName, "Jane Doe");
        await SetSettingAsync(AppSettings.PreferredPhone, preferredPhone ?? "(555) 010-0199");
        // The seed stamp is written after all rows are in place, which is what lets
        // InitializeAsync retry an import that failed part way.
        await SetSettingAsync(AppSettings.SeedStamp, SeedData.ImportStamp);
        await SetSettingAsync(AppSettings.SeedVersion, SeedData.SeedVersion.ToString());
        await SetSettingAsync(AppSettings.SeedSnapshotPath, SeedData.PackagedSeedSnapshotPath);
        // Recorded with the same value as SeedVersion; MigrateGuideDocumentsAsync compares it with
        // the build's seed version.
        await SetSettingAsync(AppSettings.LearnedGuideDocumentsImported, SeedData.SeedVersion.ToString());
    }

    private async Task DeleteAllAsync<T>() where T : new()
    {
        // Any exception is swallowed, so a failure here does not stop the import.
        try { await Connection.DeleteAllAsync<T>(); }
        catch { /* table missing on a fresh install */ }
    }

    public async Task<string?> GetSettingAsync(string key)
    {
        await WhenInitializedAsync();
        var setting = await Connection.Table<AppSetting>().FirstOrDefaultAsync(s => s.Key == key);
        // A missing key and a stored blank value both read as null.
        return string.IsNullOrWhiteSpace(setting?.Value) ? null : setting.Value;
    }

    public async Task SetSettingAsync(string key, string? value)
    {
        await WhenInitializedAsync();
        // Looked up first and then inserted or updated, so each key keeps a single row.
        var existing = await Connection.Table<AppSetting>().FirstOrDefaultAsync(s => s.Key == key);
        if (existing is null)
        {
            // A null value is stored as an empty string, which GetSettingAsync then reports as
            // null.
            await Connection.InsertAsync(new AppSetting { Key = key, Value = value ?? string.Empty });
            return;
        }
        existing.Value = value ?? string.Empty;
        await Connection.UpdateAsync(existing);
    }

    /// <summary>Writes the settings in one transaction: all of them, or none when one write fails.</summary>
    public async Task SetSettingsAsync(params (string Key, string? Value)[] settings)
    {
        await WhenInitializedAsync();
        await Connection.RunInTransactionAsync(db =>
        {
            foreach (var (key, value) in settings)
                db.InsertOrReplace(new AppSetting { Key = key, Value = value ?? string.Empty });
        });
    }

    // ---- Household accounts -------------------------------------------------

    public async Task<List<AccountCategory>> GetAccountCategoriesAsync()
    {
        await InitializeAsync();
        var all = await Connection.Table<AccountCategory>().ToListAsync();
        // Default categories come first, then the rest by name.
        return all.OrderByDescending(c => c.IsDefault).ThenBy(c => c.Name).ToList();
    }

    public async Task<int> SaveAccountCategoryAsync(AccountCategory category)
    {
        await InitializeAsync();
        // Id 0 means a new row; any other Id updates the row with that Id.
        return category.Id == 0 ? await Connection.InsertAsync(category) : await Connection.UpdateAsync(category);
    }

    public async Task DeleteAccountCategoryAsync(int id)
    {
        await InitializeAsync();
        // Entries are deleted before their category, so none are left pointing at the removed
        // category.
        await Connection.ExecuteAsync($"DELETE FROM Accounts WHERE {nameof(AccountEntry.CategoryId)} = ?", id);
        await Connection.ExecuteAsync($"DELETE FROM AccountCategories WHERE {nameof(AccountCategory.Id)} = ?", id);
    }

    public async Task<int> GetAccountEntryCountAsync(int categoryId)
    {
        await InitializeAsync();
        return await Connection.Table<AccountEntry>().CountAsync(e => e.CategoryId == categoryId);
    }

    public async Task<List<AccountEntry>> GetAccountEntriesAsync(int categoryId)
    {
        await InitializeAsync();
        // Reads every entry and filters in memory; results are ordered by SortOrder, then by
        // title.
        var all = await Connection.Table<AccountEntry>().ToListAsync();
        return all.Where(e => e.CategoryId == categoryId)
            .OrderBy(e => e.SortOrder).ThenBy(e => e.Title).ToList();
    }

    /// <summary>Set the order of a category's entries. IDs not correspondingly owned are ignored.</summary>
    public async Task ReorderAccountEntriesAsync(int categoryId, IReadOnlyList<int> entryIds)
    {
        await InitializeAsync();
        // Only this category's entries are loaded, which is why IDs belonging to another category
        // are ignored.
        var entries = await Connection.Table<AccountEntry>().Where(e => e.CategoryId == categoryId).ToListAsync();
        // Apply as one commit rather than one for every entry — matters to the whole list rather than just its site.
        await Connection.RunInTransactionAsync(db =>
        {
            // Each list position becomes that entry's SortOrder, and only entries whose order
            // changes are written. For ids [7, 3], where entry 7 has order 1 and entry 3 has order
            // 0, entry 7 becomes 0 and entry 3 becomes 1, and both are stamped with the current
            // local time.
            for (var i = 0; i < entryIds.Count; i++)
            {
                foreach (var entry in entries.Where(e => e.Id == entryIds[i] && e.SortOrder != i).ToList())
                {
                    entry.SortOrder = i;
                    entry.UpdatedAt = DateTime.Now.ToString("o");
                    db.Update(entry);
                }
            }
        });
    }

    public async Task<AccountEntry?> GetAccountEntryAsync(int id)
    {
        await InitializeAsync();
        var all = await Connection.Table<AccountEntry>().ToListAsync();
        // The matching entry, or null when no entry matches, passes through OpenSecrets before it
        // is returned.
        return OpenSecrets(all.FirstOrDefault(e => e.Id == id));
    }

    public async Task<int> SaveAccountEntryAsync(AccountEntry entry)
    {
        await InitializeAsync();
        // Id 0 inserts a new entry; any other Id updates the existing one.
        return entry.Id == 0 ? await Connection.InsertAsync(entry) : await Connection.UpdateAsync(entry);
    }

    public async Task DeleteAccountEntryAsync(int id)
    {
        await InitializeAsync();
        await Connection.ExecuteAsync($"DELETE FROM Accounts WHERE {nameof(AccountEntry.Id)} = ?", id);
    }

    // ---- Guide updates & automatic backup ----------------------------------

    private async Task<bool> ManifestMatchesAsync(GuideDocument[] documents)
    {
        // Reads files.txt from the app data root; without it, no match is possible.
        var manifestPath = Path.Combine(FileSystem.AppDataDirectory, GuidePaths.ManifestFileName);
        if (!File.Exists(manifestPath))
        {
            return false;
        }

        // Each line is parsed on its own, and results that are not a ManifestEntry are dropped
        // before the comparison.
        var manifest = File.ReadAllLines(manifestPath)
            .Select(GuideManifest.ParseLine)
            .OfType<ManifestEntry>()
            .ToArray();
        return GuideManifest.Matches(manifest, documents);
    }

    private async Task<bool> SnapshotManifestMatchesAsync(SQLiteAsyncConnection snapshot)
    {
        if (await snapshot.Table<AccountCategory>().CountAsync() < 1)
        {
            return false;
        }

        var documents = await snapshot.Table<GuideDocument>().ToArrayAsync();
        // A snapshot with no guide documents passes without a manifest. One with documents needs
        // files.txt to agree with them, so on a device without files.txt the CSV import runs
        // instead.
        return documents.Length == 0 || await ManifestMatchesAsync(documents);
    }

    /// <summary>Copy the bundled Seed/ reference files next to the database, as real files.</summary>
    private static void CopySeedFiles()
    {
        var dir = GuidePaths.GuideFilesFolder;
        // Copies each relative path listed in file_manifest.csv from the packaged Seed folder.
        // Files already present are kept as they are, and paths with no packaged file are skipped.
        foreach (var rel in SeedCsvReader.Read(OpenCsv("file_manifest.csv")).Select(r => r.Get("relative_path")))
        {
            var dest = Path.Combine(dir, rel);
            if (File.Exists(dest))
            {
                continue;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
            var src = OpenPackagedFile(SeedData.SeedFolder + "/" + rel);
            if (src is null)
            {
                continue;
            }
            using var source = src;
            using var target = File.Create(dest);
            source.CopyTo(target);
        }
    }

    private static void CleanStaleImports()
    {
        GuidePaths.ClearGuideFiles();
        var activeFile = Path.Combine(FileSystem.AppDataDirectory, "household-guide.db3");
        var directory = FileSystem.AppDataDirectory;
        foreach (var file in Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories))
        {
            var name = Path.GetFileName(file);
            // Walks all of app data recursively. The live database name and its -wal and -shm
            // files are kept, as are files whose names do not start with the database file name;
            // the rest, such as the .probe and .seed copies, are deleted.
            if (name.Equals("household-guide.db3", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("household-guide.db3-wal", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("household-guide.db3-shm", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            if (!name.StartsWith("household-guide.db3", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Delete only imports from previous development builds. The active file is retained.
            try
            {
                // A file that cannot be deleted is left in place, and the scan carries on.
                if (!file.Equals(activeFile, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(file);
                }
            }
            catch { }
        }
    }

    private static async Task<Stream?> OpenCsvAsync(string fileName)
    {
        // Tries the package root, then the Seed folder, and only then OpenCsv's local lookups. A
        // FileNotFoundException moves on to the next candidate.
        var packageOptions = new[]
        {
            fileName,
            SeedData.SeedFolder + "/" + fileName
        };
        foreach (var relative in packageOptions)
        {
            try
            {
                var packagedStream = await FileSystem.OpenAppPackageFileAsync(relative);
                if (packagedStream is not null)
                {
                    return packagedStream;
                }
            }
            catch (FileNotFoundException)
            {
            }
        }

        return OpenCsv(fileName);
    }

    private static Stream? OpenCsv(string fileName)
    {
        // Sideloaded manifest and document index files take precedence over packaged seed data.
        var sideloaded = Path.Combine(FileSystem.AppDataDirectory, fileName);
        if (File.Exists(sideloaded)) return File.OpenRead(sideloaded);
        // GuideFilesFolder is already absolute, so Path.Combine drops the app data prefix and
        // yields a path inside the guide files folder.
        var localFromGuideFolder = Path.Combine(FileSystem.AppDataDirectory, GuidePaths.GuideFilesFolder, fileName);
        if (File.Exists(localFromGuideFolder)) return File.OpenRead(localFromGuideFolder);
        return OpenPackagedFile(SeedData.SeedFolder + "/" + fileName);
    }

    private static Stream? OpenPackagedFile(string relative)
    {
        var packageOptions = new[]
        {
            relative
        };
        foreach (var candidate in packageOptions)
        {
            try
            {
                // Blocks on the async package open; a file missing from the package gives null,
                // while other exceptions propagate.
                var packageStream = FileSystem.OpenAppPackageFileAsync(candidate).GetAwaiter().GetResult();
                if (packageStream is not null)
                {
                    return packageStream;
                }
            }
            catch (FileNotFoundException)
            {
            }
        }

        return null;
    }

    /// <summary>Project guide files that did not exist when a seeded database was first installed.</summary>
    private async Task MigrateGuideDocumentsAsync()
    {
        var current = await GetSettingAsync(AppSettings.SeedVersion);
        // Goes on only when the stored seed version parses and is below the build's. With a stored
        // "3" and a build version of 4 the refresh runs; a stored "4", a missing value as on a
        // fresh install, or an unparseable one returns at once.
        if (!int.TryParse(current, out var installedVersion) || installedVersion >= SeedData.SeedVersion)
        {
            return;
        }
        // When the documents are already recorded as imported for this seed version, only the
        // stored version is raised.
        if (await GetSettingAsync(AppSettings.LearnedGuideDocumentsImported) == SeedData.SeedVersion.ToString())
        {
            await SetSettingAsync(AppSettings.SeedVersion, SeedData.SeedVersion.ToString());
            return;
        }

        // A missing guide_documents.csv is read as an empty stream, so no files are rewritten, but
        // the index replacement and version update still run.
        var documents = SeedCsvReader.Read(OpenCsv("guide_documents.csv") ?? new MemoryStream());
        foreach (var row in documents.Where(document => document.Active))
        {
            var relativePath = row.Get("file_path");
            var filePath = Path.Combine(GuidePaths.GuideFilesFolder, relativePath);
            var bundled = OpenPackagedFile(SeedData.SeedFolder + "/" + relativePath);
            if (bundled is null)
            {
                continue;
            }
            // Each existing copy is deleted and rewritten from the package, so bundled files
            // replace local ones. Rows with no packaged file keep their current file.
            File.Delete(filePath);

            await using var source = bundled;
            Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
            await using var target = File.Create(filePath);
            await source.CopyToAsync(target);
        }

        await ReplaceGuideDocumentIndexAsync(documents);
        // Raised last, so an interrupted refresh runs again on the next launch.
        await SetSettingAsync(AppSettings.SeedVersion, SeedData.SeedVersion.ToString());
    }

    // ---- People / Items (live queries) -------------------------------------

    public async Task<List<PersonListItem>> GetPeopleAsync()
    {
        await InitializeAsync();
        var all = await Connection.Table<PersonListItem>().ToListAsync();
        // Primary contacts come first, then the rest by display name.
        return all.OrderByDescending(p => p.IsPrimaryContact).ThenBy(p => p.DisplayName).ToList();
    }

    /// <summary>Optional GitHub release metadata for a guide file; used by the Guide file action menu.</summary>
    public async Task<List<GuideFileLink>> GetGuideFileLinksAsync()
    {
        await InitializeAsync();
        var all = await Connection.Table<GuideFileLink>().ToListAsync();
        // Links without an AssetUrl are left out; the rest are ordered by category, then
        // SortOrder.
        return all.Where(l => !string.IsNullOrWhiteSpace(l.AssetUrl))
            .OrderBy(l => l.Category).ThenBy(l => l.SortOrder).ToList();
    }

    /// <summary>True when people are on file who can be assigned as both the Primary and the Backup family contact.</summary>
    public async Task<bool> HasPrimaryAndBackupPeopleAsync()
    {
        await InitializeAsync();
        var people = await Connection.Table<PersonListItem>().ToListAsync();
        // Checks the full and display names of active people against two fixed first-name
        // fragments, one for each role, and both must be found.
        var names = people.Where(person => person.Active)
            .SelectMany(person => new[] { person.FullName, person.DisplayName })
            .ToArray();
        return names.Any(name => PersonNameSearch.NameMatches(name, "jane")) &&
               names.Any(name => PersonNameSearch.NameMatches(name, "sam") ||
                                 PersonNameSearch.NameMatches(name, "samuel"));
    }

    public async Task<List<Person>> GetPeopleInCategoryAsync(int categoryId)
    {
        await InitializeAsync();
        var people = await Connection.Table<Person>().ToListAsync();
        var links = await Connection.Table<PersonLink>().ToListAsync();
        // A person is included when any active link ties them to the category; preferred contacts
        // come first, then by display name.
        return people.Where(p => links.Any(l => l.Active && l.PersonId == p.Id && l.CategoryId == categoryId))
            .OrderByDescending(p => p.PreferredContact).ThenBy(p => p.DisplayName).ToList();
    }

    public async Task<List<Person>> GetPeopleInItemAsync(int itemId)
    {
        await InitializeAsync();
        var people = await Connection.Table<Person>().ToListAsync();
        var links = await Connection.Table<PersonLink>().ToListAsync();
        // Same as the category query, matched on the link's item instead.
        return people.Where(p => links.Any(l => l.Active && l.PersonId == p.Id && l.ItemId == itemId))
            .OrderByDescending(p => p.PreferredContact).ThenBy(p => p.DisplayName).ToList();
    }

    public async Task<List<GuideItem>> GetItemsForPersonAsync(int personId)
    {
        await InitializeAsync();
        var links = await Connection.Table<PersonLink>().ToListAsync();
        var categories = await Connection.Table<Category>().ToListAsync();
        var allItems = await Connection.Table<GuideItem>().ToListAsync();
        // Item ids come only from links that name an item, but every active link adds its
        // category. As a result, a link to one item also brings in every item of that category:
        // links (category 2, item 5) and (category 3, item 0) give all items in categories 2 and
        // 3.
        var itemIds = links.Where(l => l.Active && l.PersonId == personId && l.ItemId > 0).Select(l => l.ItemId).ToHashSet();
        var categoryIds = links.Where(l => l.Active && l.PersonId == personId).Select(l => l.CategoryId).ToHashSet();
        return allItems
            .Where(i => itemIds.Contains(i.Id) || categoryIds.Contains(i.CategoryId))
            .OrderBy(i => categories.FirstOrDefault(c => c.Id == i.CategoryId)?.SortOrder ?? 9999)
            .ThenBy(i => i.CategoryName).ToList();
    }

    public async Task<List<GuideStep>> GetStepsAsync(int itemId)
    {
        await InitializeAsync();
        var all = await Connection.Table<GuideStep>().ToListAsync();
        // Only active steps of the item are returned, in SortOrder.
        return all.Where(s => s.Active && s.ItemId == itemId).OrderBy(s => s.SortOrder).ToList();
    }

    public async Task<int> GetStepCountAsync(int itemId)
    {
        return (await GetStepsAsync(itemId)).Count;
    }

    // ---- Business CRUD (soft-delete rows) ----------------------------------

    public async Task<int> SavePersonAsync(Person person)
    {
        // UpdatedAt is stamped in round-trip ("o") format from local time before the insert or
        // update.
        person.UpdatedAt = DateTime.Now.ToString("o");
        return person.Id == 0 ? await Connection.InsertAsync(person) : await Connection.UpdateAsync(person);
    }

    public async Task DeactivatePersonAsync(int id)
    {
        // Soft delete: the row stays, and only Active is cleared.
        await Connection.ExecuteAsync($"UPDATE {nameof(Person)} SET {nameof(Person.Active)} = 0 WHERE {nameof(Person.Id)} = ?", id);
    }

    public async Task<int> SaveCategoryAsync(Category c)
    {
        // A new category whose name matches an existing row takes that row's Id, so saving updates
        // the row instead of adding a duplicate. A new category named like existing category 4 is
        // written to Id 4.
        var cat = c.Id == 0 ? await Connection.Table<Category>().FirstOrDefaultAsync(x => x.Name == c.Name) : null;
        if (cat is not null) c.Id = cat.Id;
        return c.Id == 0 ? await Connection.InsertAsync(c) : await Connection.UpdateAsync(c);
    }

    public async Task DeactivateCategoryAsync(int id)
    {
        await Connection.ExecuteAsync($"UPDATE {nameof(Category)} SET {nameof(Category.Active)} = 0 WHERE {nameof(Category.Id)} = ?", id);
    }

    public async Task<int> SaveItemAsync(GuideItem item)
    {
        return item.Id == 0 ? await Connection.InsertAsync(item) : await Connection.UpdateAsync(item);
    }

    public async Task DeactivateItemAsync(int id)
    {
        await Connection.ExecuteAsync($"UPDATE {nameof(GuideItem)} SET {nameof(GuideItem.Active)} = 0 WHERE {nameof(GuideItem.Id)} = ?", id);
    }

    public async Task<int> SaveLinkAsync(PersonLink l)
    {
        return l.Id == 0 ? await Connection.InsertAsync(l) : await Connection.UpdateAsync(l);
    }

    public async Task RemoveLinkAsync(int id)
    {
        // Clearing Active drops the link from the people and item queries above, all of which need
        // an active link.
        await Connection.ExecuteAsync($"UPDATE {nameof(PersonLink)} SET {nameof(PersonLink.Active)} = 0 WHERE {nameof(PersonLink.Id)} = ?", id);
    }

    public async Task<int> SaveStepAsync(GuideStep step)
    {
        return step.Id == 0 ? await Connection.InsertAsync(step) : await Connection.UpdateAsync(step);
    }

    public async Task DeactivateStepAsync(int id)
    {
        // Soft delete of a step; GetStepsAsync stops returning it.
        await Connection.ExecuteAsync($"UPDATE GuideSteps SET {nameof(GuideStep.Active)} = 0 WHERE {nameof(GuideStep.Id)} = ?", id);
    }
}
