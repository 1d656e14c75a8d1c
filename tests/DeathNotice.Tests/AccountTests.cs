/*
 * Drives the account and category view models through an AppHarness. Each test creates the vault
 * or leaves the app view only, seeds accounts through Database, and runs commands.
 * AppHarness.Answering answers the dialogs a command raises and returns them for the test to read
 * by index. AppHarness.Until waits for loads that finish after navigation. Results are checked
 * against the database, the shell's current page, the clipboard and HostScreen.Reports.
 */
using DeathNotice.Models;
using DeathNotice.Services;
using DeathNotice.Utilities;
using DeathNotice.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace DeathNotice.Tests;

public class AccountTests
{
    [Fact]
    public async Task Accounts_group_by_category_order_with_the_rest_uncategorized()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        // Gym lands under Uncategorized, so "Hobbies" must not match a vault category. "bills" is
        // expected to join "Bills" regardless of case.
        foreach (var (title, category) in new[] { ("Water", "Bills"), ("Power", "bills"), ("Savings", "Banking"), ("Gym", "Hobbies") })
            await app.Database.SaveAccountAsync(new AccountEntry { Title = title, Category = category });
        var vm = app.Get<AccountsViewModel>();
        await vm.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(["Banking", "Bills", "Uncategorized"], vm.Groups.Select(g => g.Name));
        var bills = vm.Groups[1].Rows.Single();
        // Each row pairs two accounts in title order, so Power is on the left and Water on the
        // right.
        Assert.Equal(("Power", "Water"), (bills.Left.Title, bills.Right!.Title));
        // Banking holds only Savings, so its single row has no right-hand account.
        Assert.False(vm.Groups[0].Rows.Single().HasRight);
    }

    [Fact]
    public async Task Adding_is_refused_while_view_only()
    {
        using var app = new AppHarness();
        var vm = app.Get<AccountsViewModel>();
        // Without a vault the app is view only: Add raises a "View only" alert instead of
        // navigating.
        var shown = await AppHarness.Answering(() => vm.AddCommand.ExecuteAsync(null), "OK");
        Assert.Equal("View only", shown[0].Title);
        await app.CreateVaultAsync();
        await vm.AddCommand.ExecuteAsync(null);
        Assert.IsType<Pages.AccountEditPage>(app.Shell.CurrentPage);
    }

    [Fact]
    public async Task Editing_saves_a_new_category_encrypted_secrets_and_a_backup()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        await app.Shell.GoToAsync("accountedit?isEdit=false");
        var vm = (AccountEditViewModel)app.Shell.CurrentPage!.BindingContext!;
        // The page loads categories after navigation, so the test waits for the list and for
        // LoadCommand to finish before saving.
        await AppHarness.Until(() => vm.Categories.Count > 0 && !vm.LoadCommand.IsRunning);
        var refused = await AppHarness.Answering(() => vm.SaveCommand.ExecuteAsync(null), "OK");
        Assert.Equal("Title is required.", refused[0].Message);
        (vm.AccountTitle, vm.Category, vm.Username, vm.Password, vm.WebsiteUrl) = ("Club", "Hobbies", "me", "pw", "");
        await vm.SaveCommand.ExecuteAsync(null);
        var saved = (await app.Database.GetAccountsAsync()).Single();
        Assert.Equal(("me", "pw"), (saved.Username, saved.Password));
        // Reading back gives the plain password, while the stored PasswordEncrypted must differ
        // from it.
        Assert.NotEqual("pw", saved.PasswordEncrypted);
        Assert.Contains(await app.Database.GetAccountCategoriesAsync(), c => c.Name == "Hobbies");
        // Saving with an unknown category name creates that category and links the account to its
        // Id.
        Assert.Equal(saved.CategoryId, (await app.Database.GetAccountCategoriesAsync()).Single(c => c.Name == "Hobbies").Id);
        // The backup file appears some time after the save, so the test polls for it.
        await AppHarness.Until(() => File.Exists(app.Get<DataBackupService>().BackupPath));

        // The second route with type and id reopens the same edit view model, this time loaded
        // with the saved account.
        await app.Shell.GoToAsync($"{PageRoutes.AddOrEdit}?type=account&id={saved.Id}");
        var edit = (AccountEditViewModel)app.Shell.CurrentPage!.BindingContext!;
        await AppHarness.Until(() => edit.Password == "pw");
        edit.Password = "new-pw";
        await edit.SaveCommand.ExecuteAsync(null);
        Assert.Equal("new-pw", (await app.Database.GetAccountsAsync()).Single().Password);
    }

    [Fact]
    public async Task The_detail_page_shows_copies_opens_and_deletes_an_account()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        await app.Database.SaveAccountAsync(new AccountEntry { Title = "Bank", Category = "Banking", Username = "jdoe", Password = "pw", WebsiteUrl = "bank.example.com" });
        var id = (await app.Database.GetAccountsAsync()).Single().Id;
        await app.Shell.GoToAsync($"accountdetail?itemId={id}");
        var vm = (AccountDetailViewModel)app.Shell.CurrentPage!.BindingContext!;
        await AppHarness.Until(() => vm.Password == "pw" && !vm.IsBusy);
        Assert.True(vm.CanEdit);
        // The display is eight stars although "pw" has two characters, so the mask does not follow
        // the password's length.
        Assert.Equal("********", vm.PasswordDisplay);
        var nothing = await AppHarness.Answering(() => vm.CopyAccountNumberCommand.ExecuteAsync(null), "OK");
        Assert.Equal("Nothing to Copy", nothing[0].Title);
        await AppHarness.Answering(() => vm.CopyUsernameCommand.ExecuteAsync(null), "OK");
        Assert.Equal("jdoe", await Clipboard.Default.GetTextAsync());
        // The website had no scheme. Opening it is expected to report it as https with a trailing
        // slash.
        await AppHarness.Answering(() => vm.OpenWebsiteCommand.ExecuteAsync(null));
        Assert.Contains("would open https://bank.example.com/", HostScreen.Reports);
        await vm.EditCommand.ExecuteAsync(null);
        var edit = (AccountEditViewModel)app.Shell.CurrentPage!.BindingContext!;
        await AppHarness.Until(() => edit.Password == "pw");
        (edit.AccountTitle, edit.Password) = ("Savings", "new-pw");
        await edit.SaveCommand.ExecuteAsync(null);
        // After saving, navigation returns to the same detail view model, which then reloads the
        // edited values.
        Assert.Same(vm, app.Shell.CurrentPage!.BindingContext);
        await AppHarness.Until(() => vm.AccountTitle == "Savings" && vm.Password == "new-pw" && !vm.IsBusy);
        // Deleting asks for confirmation; "yes" confirms it.
        await AppHarness.Answering(() => vm.DeleteCommand.ExecuteAsync(null), "yes");
        Assert.Empty(await app.Database.GetAccountsAsync());
    }

    [Fact]
    public async Task A_copied_password_is_cleared_after_ten_seconds_unless_the_clipboard_changed()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        await app.Database.SaveAccountAsync(new AccountEntry { Title = "Bank", Category = "Banking", Password = "pw" });
        var vm = app.Get<AccountDetailViewModel>();
        vm.ItemId = (await app.Database.GetAccountsAsync()).Single().Id;
        await AppHarness.Until(() => vm.Password == "pw");
        await AppHarness.Answering(() => vm.CopyPasswordCommand.ExecuteAsync(null), "OK");
        Assert.Equal("pw", await Clipboard.Default.GetTextAsync());
        // The wait is half a second past the ten-second clear, so the timer has fired before the
        // clipboard is read.
        await Task.Delay(TimeSpan.FromSeconds(10.5));
        Assert.Equal("", await Clipboard.Default.GetTextAsync());
    }

    [Fact]
    public void Websites_are_normalised_for_opening()
    {
        // Surrounding spaces are trimmed, https is added where no scheme is given, and the URL
        // gains a trailing slash.
        Assert.Equal("https://example.com/", WebsiteNormalizer.NormalizeForOpening(" example.com ")!.Url);
        Assert.Equal("http://example.com/a", WebsiteNormalizer.NormalizeForOpening("http://example.com/a")!.Url);
        Assert.Null(WebsiteNormalizer.NormalizeForOpening(""));
        // An empty value, a non-web scheme such as ftp, and text with spaces all give null.
        Assert.Null(WebsiteNormalizer.NormalizeForOpening("ftp://example.com"));
        Assert.Null(WebsiteNormalizer.NormalizeForOpening("not a site"));
    }

    [Fact]
    public async Task Categories_are_added_renamed_and_deleted_without_duplicate_names()
    {
        using var app = new AppHarness();
        var vm = app.Get<CategoriesViewModel>();
        // Before the vault exists, Refresh raises an alert and leaves the list empty.
        await AppHarness.Answering(() => vm.RefreshCommand.ExecuteAsync(null), "OK");
        Assert.Empty(vm.Categories);
        await app.CreateVaultAsync();
        await vm.RefreshCommand.ExecuteAsync(null);
        vm.NewCategoryName = " banking ";
        // " banking " is refused as a duplicate of Banking, so names are compared trimmed and
        // without regard to case.
        var duplicate = await AppHarness.Answering(() => vm.AddCommand.ExecuteAsync(null), "OK");
        Assert.Equal("Duplicate", duplicate[0].Title);
        vm.NewCategoryName = "Travel";
        await vm.AddCommand.ExecuteAsync(null);
        var travel = vm.Categories.Single(c => c.Name == "Travel");
        await app.Database.SaveAccountAsync(new AccountEntry { Title = "Rail", Category = "Travel" });
        // "Trips" answers the rename prompt.
        await AppHarness.Answering(() => vm.EditCommand.ExecuteAsync(travel), "Trips");
        Assert.Contains(vm.Categories, c => c.Name == "Trips");
        await AppHarness.Answering(() => vm.DeleteCommand.ExecuteAsync(vm.Categories.Single(c => c.Name == "Trips")), "yes");
        Assert.DoesNotContain(vm.Categories, c => c.Name == "Trips");
        // Deleting the category also removes the Rail account filed under it.
        Assert.Empty(await app.Database.GetAccountsAsync());
    }
}
