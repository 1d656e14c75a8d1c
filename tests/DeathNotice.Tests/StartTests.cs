using DeathNotice.Pages;
using DeathNotice.ViewModels;

namespace DeathNotice.Tests;

public class StartTests
{
    private static Page Current => Shell.Current!.CurrentPage!;

    [Fact]
    public async Task A_new_install_opens_on_the_gate_in_setup_mode_and_refuses_mismatched_codes()
    {
        using var app = new AppHarness();
        var gate = Assert.IsType<GatePage>(Current);
        var vm = (GateViewModel)gate.BindingContext!;
        await AppHarness.Until(() => vm.IsSetupMode);
        (vm.UnlockCode, vm.ConfirmCode) = ("1234", "");
        await vm.CreateCommand.ExecuteAsync(null);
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
        Assert.Equal("true", await app.Database.GetSettingAsync(Services.VaultSettingsKeys.SetupComplete));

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
        Shell.Current!.CurrentItem = new ShellContent { Route = "main", Content = new MainPage() };
        await ((Button)FindButton(Current, "Настройки")).SendClicked();
        Assert.IsType<SettingsViewModel>(MainPage.GetInnerCarouselCurrentChild());
        Assert.Same(Shell.Current.CurrentItem, MainPage.SettingsTab);
        await ((Button)FindButton(Current, "Проверка")).SendClicked();
        Assert.IsType<CheckViewModel>(MainPage.GetInnerCarouselCurrentChild());
        await ((Button)FindButton(Current, "Main Menu")).SendClicked();
        Assert.IsType<HomePage>(Current);
        await ((Button)FindButton(Current, "Шаги")).SendClicked();
        Assert.IsType<MainPage>(Current);
        Assert.IsType<StepsViewModel>(MainPage.GetInnerCarouselCurrentChild());
    }

    [Fact]
    public async Task The_gate_resets_with_the_right_code_and_restores_from_the_cloud()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        await app.Database.SaveAccountAsync(new Models.AccountEntry { Title = "Pension", Category = "Banking" });
        await app.Get<Services.CloudBackupService>().UploadCurrentBackupAsync();
        await app.Database.DeleteAccountEntryAsync((await app.Database.GetAccountsAsync()).Single().Id);
        app.Get<Services.SessionService>().Lock();
        var gate = app.Get<GateViewModel>();
        await gate.PrepareCommand.ExecuteAsync(null);
        Assert.True(gate.CanRestoreFromCloud);
        gate.UnlockCode = AppHarness.Code;
        await gate.RestoreFromCloudCommand.ExecuteAsync(null);
        Assert.IsType<MainPage>(Current);
        Assert.Single(await app.Database.GetAccountsAsync());

        gate.ShowResetWarningCommand.Execute(null);
        gate.UnlockCode = "0000";
        await gate.ConfirmResetCommand.ExecuteAsync(null);
        Assert.Equal("Incorrect code.", gate.ErrorMessage);
        gate.UnlockCode = AppHarness.Code;
        await gate.ConfirmResetCommand.ExecuteAsync(null);
        Assert.IsType<SetupWizardPage>(Current);
        Assert.Empty(await app.Database.GetAccountsAsync());
        Assert.False(await app.Get<Services.VaultService>().CodeAlreadyExistsAsync());
        Assert.Equal(4, (await app.Database.GetGuideStepsAsync("en")).Count);
    }

    internal static View FindButton(Element root, string text)
        => Find(root).OfType<Button>().First(b => b.Text == text);

    internal static IEnumerable<View> Find(Element root) => root switch
    {
        ContentPage { Content: { } c } => Find(c),
        ContentView { Content: { } c } => new[] { (View)root }.Concat(Find(c)),
        Layout l => new[] { (View)l }.Concat(l.Children.OfType<Element>().SelectMany(Find)),
        View v => [v],
        _ => [],
    };
}
