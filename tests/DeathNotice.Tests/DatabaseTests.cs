/*
 * Exercises AppDatabase and the seed import directly on a started AppHarness, without the gate or
 * pages. The harness initialises the database, so each test begins on the packaged household guide
 * seed: people, four guide steps, account categories, guide documents written to files and default
 * settings. Other tests cover a restart on the same data folder, a failed restore, account order,
 * soft deletes, and static helpers for packing the seed, reading seed CSV, matching names and
 * checking the manifest.
 */
using DeathNotice.Data;
using DeathNotice.Models;
using DeathNotice.Services;

namespace DeathNotice.Tests;

public class DatabaseTests
{
    [Fact]
    public async Task First_start_imports_the_household_guide_seed()
    {
        using var app = new AppHarness();
        var db = app.Database;
        var people = await db.GetPeopleAsync();
        Assert.Equal("Jane", people[0].DisplayName);
        Assert.True(people[0].IsPrimaryContact);
        Assert.True(await db.HasPrimaryAndBackupPeopleAsync());
        Assert.Equal(["Find the will", "Tell the bank", "Get your a few days", "Transfer the bills"], (await db.GetGuideStepsAsync("en")).Select(s => s.Title));
        Assert.Equal(2, (await db.GetStepsAsync(3)).Count);
        Assert.Single(await db.GetPeopleInCategoryAsync(1));
        Assert.Contains(await db.GetItemsForPersonAsync(2), i => i.Name == "Bank accounts");
        var documents = await db.LoadGuideDocumentsAsync();
        Assert.Contains("grey box", documents.Single(d => d.DisplayTitle == "Where the will is kept").BodyMarkdown);
        // Each seeded document needs its file written to disk, not only a row.
        Assert.All(documents, d => Assert.True(File.Exists(d.FilePath)));
        Assert.Equal("US", await db.GetSettingAsync(AppSettings.PhoneCountryCode));
        Assert.Equal(AccountCategories.Defaults.Count, (await db.GetAccountCategoriesAsync()).Count);
    }

    [Fact]
    public async Task A_later_start_keeps_the_data_and_a_newer_seed_version_reimports_documents()
    {
        string dir;
        using (var first = new AppHarness())
        {
            dir = first.DataDir;
            await first.Database.SaveContactAsync(new PersonContact { Name = "Ann", Relationship = "Friend" });
            // A seed version of 0 and a cleared import flag make the next start treat the seed as
            // newer and import the guide documents again.
            await first.Database.SetSettingAsync(AppSettings.SeedVersion, "0");
            await first.Database.SetSettingAsync(AppSettings.LearnedGuideDocumentsImported, "0");
            // The first document's file is deleted so that the reimport has to write it back.
            File.Delete((await first.Database.LoadGuideDocumentsAsync())[0].FilePath);
            // A guide file of the household's own, listed in a side-loaded index but not in the package.
            File.WriteAllText(Path.Combine(GuidePaths.GuideFilesFolder, "Wills", "letter.md"), "A letter for Sam.");
            using var packaged = new StreamReader(await Microsoft.Maui.Storage.FileSystem.OpenAppPackageFileAsync("Seed/guide_documents.csv"));
            // A copy of the packaged index in the data folder gets a third row pointing at the
            // household's own file; after the restart there must be three documents, each with a
            // file.
            File.WriteAllText(Path.Combine(dir, "guide_documents.csv"), packaged.ReadToEnd().TrimEnd() + "\n3,1,1,Wills/letter.md,md,Letter,guide,0,3,2026-11-20,\n");
        }
        // Passing the same folder restarts on the kept data instead of a new temporary folder.
        using var again = new AppHarness(dir);
        Assert.Single(await again.Database.GetContactsAsync());
        Assert.Equal(SeedData.SeedVersion.ToString(), await again.Database.GetSettingAsync(AppSettings.SeedVersion));
        var documents = await again.Database.LoadGuideDocumentsAsync();
        Assert.Equal(3, documents.Count);
        Assert.All(documents, d => Assert.True(File.Exists(d.FilePath)));
    }

    [Fact]
    public async Task A_restore_from_a_file_that_cannot_be_read_keeps_the_live_data()
    {
        using var app = new AppHarness();
        await app.Database.SaveContactAsync(new PersonContact { Name = "Ann", Relationship = "Friend" });
        // A missing source throws FileNotFoundException, and the contact saved before it is still
        // there.
        await Assert.ThrowsAsync<FileNotFoundException>(() => app.Database.ReplaceWithAsync(Path.Combine(app.DataDir, "missing.db3")));
        Assert.Single(await app.Database.GetContactsAsync());
    }

    [Fact]
    public async Task Accounts_and_categories_round_trip_with_reorder_and_per_category_delete()
    {
        using var app = new AppHarness();
        var db = app.Database;
        await db.SaveAccountCategoryAsync(new AccountCategory { Name = "Travel" });
        var travel = (await db.GetAccountCategoriesAsync()).Single(c => c.Name == "Travel");
        foreach (var title in new[] { "Airline", "Rail" })
            await db.SaveAccountAsync(new AccountEntry { Title = title, Category = "travel" });
        var ids = (await db.GetAccountEntriesAsync(travel.Id)).Select(e => e.Id).ToList();
        Assert.Equal(2, await db.GetAccountEntryCountAsync(travel.Id));
        // The reorder takes the ids in their new order; reversing the two swaps the entries.
        await db.ReorderAccountEntriesAsync(travel.Id, [ids[1], ids[0]]);
        Assert.Equal(["Rail", "Airline"], (await db.GetAccountEntriesAsync(travel.Id)).Select(e => e.Title));
        // Deleting the category also removes its entries.
        await db.DeleteAccountCategoryAsync(travel.Id);
        Assert.Empty(await db.GetAccountsAsync());
        Assert.DoesNotContain(await db.GetAccountCategoriesAsync(), c => c.Name == "Travel");
    }

    [Fact]
    public async Task Soft_deletes_hide_rows()
    {
        using var app = new AppHarness();
        var db = app.Database;
        // Deactivating a step hides it from later reads; the link removal and the person
        // deactivation below work the same way.
        await db.DeactivateStepAsync((await db.GetStepsAsync(1))[0].Id);
        Assert.Empty(await db.GetStepsAsync(1));
        await db.RemoveLinkAsync(1);
        Assert.Empty(await db.GetPeopleInCategoryAsync(1));
        await db.DeactivatePersonAsync(2);
        // Person 2 is needed for the primary-and-backup check, so deactivating it makes that check
        // fail.
        Assert.False(await db.HasPrimaryAndBackupPeopleAsync());
    }

    [Fact]
    public void PackSeedIntoProject_copies_the_newest_database_and_manifest_or_throws_without_one()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var backup = Directory.CreateDirectory(Path.Combine(root, "backup")).FullName;
        File.WriteAllText(Path.Combine(backup, "old.db"), "old");
        // old.db is dated a day back so that new.db is the newest by write time and is the one
        // copied.
        File.SetLastWriteTimeUtc(Path.Combine(backup, "old.db"), DateTime.UtcNow.AddDays(-1));
        File.WriteAllText(Path.Combine(backup, "new.db"), "new");
        File.WriteAllText(Path.Combine(backup, "manifest.json"), "{}");
        PackagedDataImport.PackSeedIntoProject(Path.Combine(root, "app"), backup);
        var raw = Path.Combine(root, "app", "Resources", "Raw");
        Assert.Equal("new", File.ReadAllText(Path.Combine(raw, "household-guide.db3.db")));
        Assert.True(File.Exists(Path.Combine(raw, "household-guide.db3.json")));
        // With the app folder given as the backup source, no database is found and the call
        // throws.
        Assert.Throws<InvalidOperationException>(() => PackagedDataImport.PackSeedIntoProject(root, Path.Combine(root, "app")));
    }

    [Fact]
    public void Seed_csv_reader_handles_quotes_defaults_and_inactive_rows()
    {
        // The header row names the columns; a doubled quote inside quotes stands for one quote,
        // and a comma inside quotes stays in the field.
        var csv = "id,name,active\n1,\"Smith, \"\"Jo\"\"\",1\n2,,0\n";
        var rows = SeedCsvReader.Read(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(csv)));
        Assert.Equal("Smith, \"Jo\"", rows[0].Get("name"));
        Assert.Equal("none", rows[1].Get("name", "none"));
        Assert.Equal("", rows[0].Get("missing"));
        Assert.False(rows[1].Active);
        Assert.True(PersonNameSearch.NameMatches("Samuel Doe", "samuel"));
        // NameMatches ignores case, but a mere prefix does not count: samuel matches the full
        // name, while sam does not match Samantha.
        Assert.False(PersonNameSearch.NameMatches("Samantha", "sam"));
    }

    [Fact]
    public void The_manifest_check_reports_a_document_without_a_file_as_a_mismatch()
    {
        // A document with a null FilePath cannot match the manifest entry, so Matches returns
        // false rather than throwing.
        Assert.False(GuideManifest.Matches([new ManifestEntry("Wills/where-is-the-will.md")], [new GuideDocument { FilePath = null! }]));
    }
}
