/*
 * Covers the path from a fresh or restarted install up to the main page: the gate in setup or
 * unlock mode, the setup wizard, the main page's navigation strip, and restoring or resetting from
 * the gate. Tests look at Shell.Current's page directly and find buttons by their text with
 * FindButton, which walks the visual tree through Find. Restart tests run one harness, keep its
 * data folder, dispose it and start a second harness on the same folder.
 */
using DeathNotice.Pages;
using DeathNotice.ViewModels;

namespace DeathNotice.Tests;

public class StartTests
{
    /// <summary>
    /// Reads the shell's page on each access, so it follows navigation.
    /// </summary>
    private static Page Current => Shell.Current!.CurrentPage!;

    [Fact]
    public async Task A_new_install_opens_on_the_gate_in_setup_mode_and_refuses_mismatched_codes()
    {
        using var app = new AppHarness();
        var gate = Assert.IsType<GatePage>(Current);
        var vm = (GateViewModel)gate.BindingContext!;
        // A new data folder has no code, so the gate ends up in setup mode once it has checked.
        await AppHarness.Until(() => vm.IsSetupMode);
        (vm.UnlockCode, vm.ConfirmCode) = ("1234", "");
        await vm.CreateCommand.ExecuteAsync(null);
        // An empty confirmation is refused before the two codes are compared.
        Assert.Equal("Enter and confirm your unlock code.", vm.ErrorMessage);
        vm.ConfirmCode = "1235";
        await vm.CreateCommand.ExecuteAsync(null);
        Assert.Equal("Codes do not match.", vm.ErrorMessage);
    }

    [Fact]
    public async Task Creating_a_code_leads_to_the_wizard_whose_finish_shows_the_main_page()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        var wizard = (SetupWizardViewModel)Assert.IsType<SetupWizardPage>(Current).BindingContext!;
        wizard.StartWizardCommand.Execute(null);
        // The first Next passes the intro; the second is refused while both names are empty.
        await wizard.NextCommand.ExecuteAsync(null);
        var refused = await AppHarness.Answering(() => wizard.NextCommand.ExecuteAsync(null), "OK");
        Assert.Contains("both names", refused[0].Message);
        (wizard.RecipientName, wizard.AuthorName) = ("Jane", "Alex");
        await wizard.NextCommand.ExecuteAsync(null);
        (wizard.EmailAddress, wizard.EmailPassword) = ("alex@example.com", "mail-pw");
        await wizard.NextCommand.ExecuteAsync(null);
        (wizard.BankName, wizard.BankPassword) = ("Maple Grove Savings", "bank-pw");
        await wizard.NextCommand.ExecuteAsync(null);
        wizard.WaterAccount = "W-77";
        await wizard.NextCommand.ExecuteAsync(null);
        Assert.True(wizard.IsDoneStep);
        var accounts = await app.Database.GetAccountsAsync();
        Assert.Equal("mail-pw", accounts.Single(a => a.Category == "Email & digital").Password);
        Assert.Equal("bank-pw", accounts.Single(a => a.Category == "Banking").Password);
        Assert.Equal("W-77", accounts.Single(a => a.Category == "Bills").AccountNumber);
        // Finishing stores the setup-complete flag as the string true.
        Assert.Equal("true", await app.Database.GetSettingAsync(Services.VaultSettingsKeys.SetupComplete));
        var settings = app.Get<SettingsViewModel>();
        await settings.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(("Jane", "Alex"), (settings.RecipientName, settings.AuthorName));

        // Continue on the done step leaves the wizard for the main page.
        await ((Button)FindButton(Current, "Continue")).SendClicked();
        Assert.IsType<MainPage>(Current);
    }

    [Fact]
    public async Task A_restart_asks_for_the_code_and_the_right_code_opens_the_main_page()
    {
        string dir;
        using (var first = new AppHarness())
        {
            dir = first.DataDir;
            await first.CreateVaultAsync();
        }
        // The second harness opens the same folder, where a code already exists, so the gate asks
        // for it.
        using var app = new AppHarness(dir);
        var vm = (GateViewModel)Assert.IsType<GatePage>(Current).BindingContext!;
        await AppHarness.Until(() => !vm.IsSetupMode);
        vm.UnlockCode = AppHarness.Code;
        await vm.UnlockCommand.ExecuteAsync(null);
        Assert.IsType<MainPage>(Current);
        Assert.True(app.Get<Services.SessionService>().CanEdit);
    }

    [Fact]
    public async Task The_main_nav_strip_switches_panes_and_reaches_the_shell_routes()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        // A MainPage is put into the shell directly so that its navigation strip can be clicked;
        // buttons are found by their text as it stands.
        Shell.Current!.CurrentItem = new ShellContent { Route = "main", Content = new MainPage() };
        await ((Button)FindButton(Current, "Настройки")).SendClicked();
        Assert.IsType<SettingsViewModel>(MainPage.GetCurrentPaneViewModel());
        // Switching to the settings pane also makes the settings tab the shell's current item.
        Assert.Same(Shell.Current.CurrentItem, MainPage.SettingsTab);
        await ((Button)FindButton(Current, "Проверка")).SendClicked();
        Assert.IsType<CheckViewModel>(MainPage.GetCurrentPaneViewModel());
        // Main Menu leads to the home page, and the steps button there returns to MainPage with
        // the steps pane showing.
        await ((Button)FindButton(Current, "Main Menu")).SendClicked();
        Assert.IsType<HomePage>(Current);
        await ((Button)FindButton(Current, "Шаги")).SendClicked();
        Assert.IsType<MainPage>(Current);
        Assert.IsType<StepsViewModel>(MainPage.GetCurrentPaneViewModel());
        // MainPage holds exactly one Main Menu button.
        Assert.Single(Find(Current).OfType<Button>(), b => b.Text == "Main Menu");
        await Shell.Current.GoToAsync("//GuideView");
        // The steps page reached by its route has its own Main Menu button, which leads home.
        await ((Button)FindButton(Assert.IsType<StepsPage>(Current), "Main Menu")).SendClicked();
        Assert.IsType<HomePage>(Current);
    }

    [Fact]
    public async Task The_gate_restores_another_installs_backup_with_its_code_and_resets_to_a_new_code()
    {
        string cloud, installId;
        using (var first = new AppHarness())
        {
            await first.CreateVaultAsync();
            await first.Database.SaveAccountAsync(new Models.AccountEntry { Title = "Pension", Category = "Banking", Password = "pw" });
            // Uploads a backup to the first install's cloud subfolder and keeps that install's id
            // for the search later on.
            await first.Get<Services.CloudBackupService>().UploadCurrentBackupAsync();
            (cloud, installId) = (Path.Combine(first.DataDir, "cloud"), await Services.AppInstallIdService.GetInstallIdAsync());
        }
        using var app = new AppHarness();
        // The second install looks in the first install's cloud folder but creates a different
        // code.
        app.Get<Services.AppSettings>().CloudFolder = cloud;
        await app.CreateVaultAsync("1212");
        var settings = app.Get<SettingsViewModel>();
        await settings.RefreshCommand.ExecuteAsync(null);
        Assert.Equal("No cloud backup yet.", settings.CloudStatusText);
        // Entering the other install's id lets the status find its backup.
        settings.InstallIdText = installId;
        await AppHarness.Until(() => settings.CloudStatusText.StartsWith("Cloud backup found"));

        // Locking sends the gate back to unlock mode, and PrepareCommand lets it see the cloud
        // backup.
        app.Get<Services.SessionService>().Lock();
        var gate = app.Get<GateViewModel>();
        await gate.PrepareCommand.ExecuteAsync(null);
        Assert.True(gate.CanRestoreFromCloud);
        gate.UnlockCode = "1212";
        await gate.RestoreFromCloudCommand.ExecuteAsync(null);
        // The backup is bound to the code it was made under, so restoring while the local code is
        // 1212 fails.
        Assert.Equal("The cloud backup was made under a different unlock code.", gate.ErrorMessage);
        // Changing the local code to the backup's code lets the restore go ahead.
        await app.Get<Services.VaultService>().ChangeUnlockCodeAsync(AppHarness.Code, null);
        gate.UnlockCode = AppHarness.Code;
        await gate.RestoreFromCloudCommand.ExecuteAsync(null);
        Assert.IsType<MainPage>(Current);
        Assert.Equal("pw", (await app.Database.GetAccountsAsync()).Single().Password);

        gate.ShowResetWarningCommand.Execute(null);
        gate.UnlockCode = "0000";
        // A reset needs the current code; a wrong one is refused.
        await gate.ConfirmResetCommand.ExecuteAsync(null);
        Assert.Equal("Incorrect code.", gate.ErrorMessage);
        gate.UnlockCode = AppHarness.Code;
        await gate.ConfirmResetCommand.ExecuteAsync(null);
        // A reset returns the gate to setup mode with the accounts and the code gone, while the
        // four seeded guide steps remain.
        Assert.True(((GateViewModel)Assert.IsType<GatePage>(Current).BindingContext!).IsSetupMode);
        Assert.Empty(await app.Database.GetAccountsAsync());
        Assert.False(await app.Get<Services.VaultService>().CodeAlreadyExistsAsync());
        Assert.Equal(4, (await app.Database.GetGuideStepsAsync("en")).Count);
        // A new code after the reset leads to the wizard, and new accounts still keep their
        // passwords.
        await app.CreateVaultAsync("2222");
        Assert.IsType<SetupWizardPage>(Current);
        await app.Database.SaveAccountAsync(new Models.AccountEntry { Title = "Gas", Category = "Bills", Password = "gas-pw" });
        Assert.Equal("gas-pw", (await app.Database.GetAccountsAsync()).Single().Password);
    }

    /// <summary>
    /// Returns the first button with exactly that text and throws if there is none.
    /// </summary>
    internal static View FindButton(Element root, string text)
        => Find(root).OfType<Button>().First(b => b.Text == text);

    /// <summary>
    /// Walks the tree depth first: a page yields its content, content views and layouts yield
    /// themselves and then their children, other views yield only themselves, and anything else
    /// yields nothing.
    /// </summary>
    internal static IEnumerable<View> Find(Element root) => root switch
    {
        ContentPage { Content: { } c } => Find(c),
        ContentView { Content: { } c } => new[] { (View)root }.Concat(Find(c)),
        Layout l => new[] { (View)l }.Concat(l.Children.OfType<Element>().SelectMany(Find)),
        View v => [v],
        _ => [],
    };
}
