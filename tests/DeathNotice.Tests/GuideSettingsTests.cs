/*
 * Drives the guide steps, step links, home progress, settings, editing lock, cloud backup and
 * erase flows through the running app. Each test builds a harness and creates the vault with the
 * default code. It then either navigates the Shell and takes the page's view model, or resolves a
 * view model from the container and calls RefreshCommand itself. Dialogs are answered in the order
 * the command shows them. The database, session and vault services are queried afterwards to
 * confirm the effect beyond the screen.
 */
using DeathNotice.Controls;
using DeathNotice.Models;
using DeathNotice.Pages;
using DeathNotice.Services;
using DeathNotice.ViewModels;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace DeathNotice.Tests;

public class GuideSettingsTests
{
    [Fact]
    public async Task Steps_are_listed_added_renamed_and_deleted()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        await app.Shell.GoToAsync("//GuideView");
        var vm = (StepsViewModel)app.Shell.CurrentPage!.BindingContext!;
        // The seeded guide has four steps.
        await AppHarness.Until(() => vm.Steps.Count == 4);
        vm.Steps[0].Title = "Find the signed will";
        // PersistCommand writes an in-place edit of one step straight to the database.
        await vm.PersistCommand.ExecuteAsync(vm.Steps[0]);
        Assert.Equal("Find the signed will", (await app.Database.GetStepAsync(vm.Steps[0].Id)).Title);
        await vm.AddCommand.ExecuteAsync(null);
        var edit = (StepEditViewModel)Assert.IsType<StepEditPage>(app.Shell.CurrentPage).BindingContext!;
        // After the four seeded steps, the new step is offered sort order 4.
        await AppHarness.Until(() => edit.SortOrderText == "4");
        (edit.StepTitle, edit.Body) = ("Cancel the newspaper", "Call the shop.");
        await edit.SaveCommand.ExecuteAsync(null);
        await AppHarness.Until(() => !vm.RefreshCommand.IsRunning);
        Assert.Equal("Cancel the newspaper", vm.Steps[^1].Title);
        // Deleting the added step brings both the list and the user's stored steps back to four.
        await AppHarness.Answering(() => vm.DeleteCommand.ExecuteAsync(vm.Steps[^1]), "yes");
        Assert.Equal(4, vm.Steps.Count);
        Assert.Equal(4, (await app.Database.GetUserGuideStepsAsync(GuideUserConstants.StepUserId)).Count);
    }

    [Fact]
    public async Task A_step_links_an_account_and_a_contact_shown_as_links_to_their_pages_or_says_there_is_nothing_to_link()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        await app.Shell.GoToAsync($"{Routes.StepEdit}?id=2");
        var vm = (StepEditViewModel)app.Shell.CurrentPage!.BindingContext!;
        await AppHarness.Until(() => vm.StepTitle == "Tell the bank");
        // With no account saved, inserting an account link shows an alert titled No links and
        // inserts nothing.
        var none = await AppHarness.Answering(() => vm.InsertAccountLinkCommand.ExecuteAsync(null), "OK");
        Assert.Equal("No links", none[0].Title);

        await app.Database.SaveAccountAsync(new AccountEntry { Title = "Savings", Category = "Banking" });
        await app.Database.SaveContactAsync(new PersonContact { Name = "Jane", Relationship = "Daughter" });
        // Navigating again reloads the step, so the new account and contact appear in the pickers.
        await app.Shell.GoToAsync($"{Routes.StepEdit}?id=2");
        vm = (StepEditViewModel)app.Shell.CurrentPage!.BindingContext!;
        await AppHarness.Until(() => vm.HasAccounts && vm.HasContacts);
        vm.SelectedAccount = vm.Accounts[0];
        await vm.InsertAccountLinkCommand.ExecuteAsync(null);
        vm.SelectedContact = vm.Contacts[0];
        await vm.InsertContactLinkCommand.ExecuteAsync(null);
        await vm.SaveCommand.ExecuteAsync(null);
        var body = (await app.Database.GetStepAsync(2)).Body;
        // Each insert appends a [[kind:id]] marker, and the two markers are joined by CRLF.
        Assert.EndsWith($"[[account:{vm.Accounts[0].Id}]]\r\n[[contact:{vm.Contacts[0].Id}]]", body);

        // An extra marker for an unknown account id is appended; it must neither show as a link
        // nor leave raw [[ text visible.
        var view = new StepBodyView { Body = body + " [[account:999]]" };
        var labels = ((Layout)view.Content!).Children.Cast<Label>().ToList();
        // The polling waits for three visible tappable labels: one URL already in the step body
        // plus the account and contact markers, shown by name.
        await AppHarness.Until(() => labels.Count(l => l.GestureRecognizers.Count > 0 && l.IsVisible) == 3);
        var links = labels.Where(l => l.IsVisible && l.GestureRecognizers.Count > 0).ToList();
        Assert.Equal(["https://example.com/bereavement.", "Savings", "Jane"], links.Select(l => l.Text));
        Assert.DoesNotContain(labels, l => l.IsVisible && (l.Text ?? "").Contains("[["));
        // Tapping the account link opens its detail page with its id, and tapping the contact link
        // opens the contact editor on that contact.
        links[1].GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(links[1]);
        Assert.Equal(vm.Accounts[0].Id, ((AccountDetailViewModel)Assert.IsType<AccountDetailPage>(app.Shell.CurrentPage).BindingContext!).ItemId);
        links[2].GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(links[2]);
        var contact = (ContactEditViewModel)Assert.IsType<ContactEditPage>(app.Shell.CurrentPage).BindingContext!;
        await AppHarness.Until(() => contact.PersonName == "Jane");
    }

    [Fact]
    public async Task Home_shows_the_next_step_and_ticking_it_unlocks_the_following_one()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        await app.Shell.GoToAsync("//menu");
        var vm = (HomeViewModel)app.Shell.CurrentPage!.BindingContext!;
        // Waits until the home page has a next step and its refresh has ended.
        await AppHarness.Until(() => vm.HasNextStep && !vm.RefreshCommand.IsRunning);
        Assert.Equal(("Step 0 of 4 complete", "Find the will"), (vm.ProgressText, vm.NextStepTitle));
        // Setting NextStepChecked marks the step done, and the next step and progress text update
        // without any command.
        vm.NextStepChecked = true;
        await AppHarness.Until(() => vm.NextStepTitle == "Tell the bank");
        Assert.Equal("Step 1 of 4 complete", vm.ProgressText);
        await vm.OpenAccountsCommand.ExecuteAsync(null);
        Assert.IsType<AccountsPage>(app.Shell.CurrentPage);
    }

    [Fact]
    public async Task A_step_is_shown_only_once_unlocked_except_the_a_few_days_step_after_all_before_it()
    {
        using var app = new AppHarness();
        var db = app.Database;
        var home = app.Get<HomeViewModel>();
        // Steps are read and saved straight through the database, so the home view model is
        // refreshed by hand after each save.
        var steps = await db.GetGuideStepsAsync("en");
        steps[0].IsCompleted = true;
        await db.SaveStepAsync(steps[0]);
        await home.RefreshCommand.ExecuteAsync(null);
        // With only the first step done, no next step is shown yet, and the title falls back to
        // the review text.
        Assert.False(home.HasNextStep);
        Assert.Equal("Review completed steps", home.NextStepTitle);
        steps[1].IsCompleted = true;
        await db.SaveStepAsync(steps[1]);
        await home.RefreshCommand.ExecuteAsync(null);
        Assert.True(home.HasNextStep);
        // Once the first two steps are done, the third step becomes next and shows its body.
        Assert.Equal("Get your a few days", home.NextStepTitle);
        Assert.StartsWith("Take a few days", home.NextStepBody);
    }

    [Fact]
    public async Task Settings_save_the_texts_change_the_code_and_refuse_mismatched_codes()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        var vm = app.Get<SettingsViewModel>();
        await vm.RefreshCommand.ExecuteAsync(null);
        (vm.RecipientName, vm.WelcomeTitle) = (" Jane ", "For my family");
        // Saving trims the recipient name.
        await AppHarness.Answering(() => vm.SaveProfileCommand.ExecuteAsync(null), "OK");
        Assert.Equal(("Jane", "For my family"), ((await app.Database.GetSettingsAsync()).RecipientName, (await app.Database.GetSettingsAsync()).WelcomeTitle));
        (vm.NewUnlockCode, vm.ConfirmUnlockCode) = ("5555", "5556");
        // New codes that do not match are refused with one alert.
        var refused = await AppHarness.Answering(() => vm.ChangeUnlockCodeCommand.ExecuteAsync(null), "OK");
        Assert.Equal("The new codes do not match.", refused[0].Message);
        (vm.ConfirmUnlockCode, vm.UnlockHint) = ("5555", "my birthday");
        await AppHarness.Answering(() => vm.ChangeUnlockCodeCommand.ExecuteAsync(null), "OK");
        // The hint entered with the matching code is saved along with it, as the reload below
        // shows.
        Assert.True(await app.Get<VaultService>().VerifyAsync("5555"));
        vm.SelectedPhoneRegionName = "Canada";
        // Choosing a region name saves its code without a command, so the test polls the stored
        // setting; .Result blocks inside each check.
        await AppHarness.Until(() => app.Database.GetSettingAsync(AppSettings.PhoneCountryCode).Result == "CA");
        // Resolving again and refreshing reads the saved region and hint back from storage.
        var reloaded = app.Get<SettingsViewModel>();
        await reloaded.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(("Canada", "my birthday"), (reloaded.SelectedPhoneRegionName, reloaded.UnlockHint));
        await AppHarness.Answering(() => vm.CopyInstallIdCommand.ExecuteAsync(null), "OK");
        Assert.Equal(vm.InstallIdText, await Clipboard.Default.GetTextAsync());
        // The install id copied to the clipboard is 32 characters long.
        Assert.Equal(32, vm.InstallIdText.Length);
    }

    [Fact]
    public async Task The_editing_lock_needs_the_right_code_to_come_off()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        var vm = app.Get<SettingsViewModel>();
        // Turning the lock on asks for confirmation and then shows an alert; afterwards the
        // session no longer allows editing.
        await AppHarness.Answering(() => vm.ToggleEditingLockCommand.ExecuteAsync(null), "yes", "OK");
        Assert.False(app.Get<SessionService>().CanEdit);
        await app.Shell.GoToAsync("//GuideView");
        var steps = (StepsViewModel)app.Shell.CurrentPage!.BindingContext!;
        await AppHarness.Until(() => steps.Steps.Count == 4);
        // Both the steps view model and its Add step button reflect the lock.
        Assert.False(steps.CanEdit || StartTests.FindButton(app.Shell.CurrentPage!, "Add step").IsVisible);
        // Turning the lock off asks for the code; a wrong code shows a second alert, and the lock
        // stays on.
        var wrong = await AppHarness.Answering(() => vm.ToggleEditingLockCommand.ExecuteAsync(null), "0000", "OK");
        Assert.Equal("That unlock code is not correct.", wrong[1].Message);
        Assert.True(vm.EditingLocked);
        await AppHarness.Answering(() => vm.ToggleEditingLockCommand.ExecuteAsync(null), AppHarness.Code, "OK");
        Assert.True(app.Get<SessionService>().CanEdit);
        // The steps page only picks up the change on its next refresh.
        await steps.RefreshCommand.ExecuteAsync(null);
        Assert.True(steps.CanEdit);
    }

    [Fact]
    public async Task Cloud_backup_status_and_restore_from_settings()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        var vm = app.Get<SettingsViewModel>();
        await vm.RefreshCommand.ExecuteAsync(null);
        Assert.Equal("No cloud backup yet.", vm.CloudStatusText);
        // The harness sets DEATHNOTICE_CLOUD_DIR to a subfolder of the data folder, where this
        // upload is then found.
        await vm.BackupToCloudCommand.ExecuteAsync(null);
        Assert.True(vm.HasRemoteBackup);
        Assert.StartsWith("Cloud backup found", vm.CloudStatusText);
        // The restore asks for confirmation, then reports success with the backup time in its
        // second alert.
        var shown = await AppHarness.Answering(() => vm.RestoreFromCloudCommand.ExecuteAsync(null), "yes", "OK");
        Assert.StartsWith("Your notice was restored from the cloud backup. Backup made:", shown[1].Message);
    }

    [Fact]
    public async Task Erasing_leaves_no_contact_account_or_code()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        await app.Database.SaveContactAsync(new PersonContact { Name = "Ann", Relationship = "Friend" });
        await app.Database.SaveAccountAsync(new AccountEntry { Title = "Bank", Category = "Banking" });
        var vm = app.Get<SettingsViewModel>();
        // Erasing asks twice; "no" to the second question cancels, and the contact remains.
        await AppHarness.Answering(() => vm.EraseLocalGuideCommand.ExecuteAsync(null), "yes", "no");
        Assert.Single(await app.Database.GetContactsAsync());
        // Two confirmations followed by the closing alert remove contacts, accounts and the code,
        // and lock the session.
        await AppHarness.Answering(() => vm.EraseLocalGuideCommand.ExecuteAsync(null), "yes", "yes", "OK");
        Assert.Empty(await app.Database.GetContactsAsync());
        Assert.Empty(await app.Database.GetAccountsAsync());
        Assert.False(await app.Get<VaultService>().CodeAlreadyExistsAsync());
        Assert.False(app.Get<SessionService>().IsUnlocked);
    }
}
