/*
 * Builds the setup wizard's whole layout once, with one stack per step, each passed to Shown with
 * the name of one of the view model's step flags. Entry fields bind by property name to the view
 * model, and the step navigation row calls its Back, Next and Skip the rest commands. Skip setup
 * and Continue both leave the wizard through ShowMain, which puts the dashboard in its place.
 */
using DeathNotice.Pages;
using DeathNotice.ViewModels;

namespace DeathNotice;

/// <summary>The setup wizard shown after the first unlock code is created.</summary>
public sealed class SetupWizardPage : ContentPage
{
    public SetupWizardPage()
    {
        // The view model is taken from the app's service container when the page is built, so
        // App.Services has to be ready before this constructor runs.
        var vm = App.Services.GetRequiredService<SetupWizardViewModel>();
        // Every binding below is a property name looked up against this context at run time;
        // nameof only makes the compiler check that the name exists on the view model.
        BindingContext = vm;
        Title = "Setup";
        // The ScrollView lets the longer steps, such as the twelve utility fields, run past the
        // height of the screen.
        Content = new ScrollView
        {
            Content = PageParts.Stack(
                PageParts.Text(nameof(vm.ProgressText)),
                PageParts.Stack(
                    PageParts.Heading("Set up your notice"),
                    new Label { Text = "A few questions fill in the accounts your family will need. You can skip them." },
                    PageParts.Action("Start", vm.StartWizardCommand),
                    new Button { Text = "Skip setup", Command = new Command(async () => { await vm.SkipWizardCommand.ExecuteAsync(null); ShowMain(); }) })
                    .Shown(nameof(vm.IsChoiceStep)),
                PageParts.Text(nameof(vm.PrivacyNoUploadText)).Shown(nameof(vm.IsPrivacyStep)),
                PageParts.Stack(
                    PageParts.Field("Who is this notice for?", nameof(vm.RecipientName)),
                    PageParts.Field("Your name", nameof(vm.AuthorName))).Shown(nameof(vm.IsNamesStep)),
                PageParts.Stack(
                    PageParts.Field("Email address", nameof(vm.EmailAddress)),
                    PageParts.Field("Email password", nameof(vm.EmailPassword), password: true),
                    PageParts.Field("Email website", nameof(vm.EmailWebsite)),
                    PageParts.Field("Access notes", nameof(vm.EmailAccessNotes))).Shown(nameof(vm.IsEmailStep)),
                PageParts.Stack(
                    PageParts.Field("Bank name", nameof(vm.BankName)),
                    PageParts.Field("Account number", nameof(vm.BankAccountNumber)),
                    PageParts.Field("Username", nameof(vm.BankUsername)),
                    PageParts.Field("Password", nameof(vm.BankPassword), password: true),
                    PageParts.Field("Website", nameof(vm.BankWebsite)),
                    PageParts.Field("Access notes", nameof(vm.BankAccessNotes))).Shown(nameof(vm.IsBankStep)),
                PageParts.Stack(
                    PageParts.Field("Electricity account", nameof(vm.ElectricAccount)),
                    PageParts.Field("Electricity access code", nameof(vm.ElectricAccessCode)),
                    PageParts.Field("Electricity website", nameof(vm.ElectricWebsite)),
                    PageParts.Field("Water account", nameof(vm.WaterAccount)),
                    PageParts.Field("Water access code", nameof(vm.WaterAccessCode)),
                    PageParts.Field("Water website", nameof(vm.WaterWebsite)),
                    PageParts.Field("Gas account", nameof(vm.GasAccount)),
                    PageParts.Field("Gas access code", nameof(vm.GasAccessCode)),
                    PageParts.Field("Gas website", nameof(vm.GasWebsite)),
                    PageParts.Field("Internet account", nameof(vm.InternetAccount)),
                    PageParts.Field("Internet access code", nameof(vm.InternetAccessCode)),
                    PageParts.Field("Internet website", nameof(vm.InternetWebsite))).Shown(nameof(vm.IsUtilitiesStep)),
                PageParts.Stack(
                    new Label { Text = "Your notice is ready." },
                    new Button { Text = "Continue", Command = new Command(ShowMain) }).Shown(nameof(vm.IsDoneStep)),
                PageParts.Row(
                    PageParts.Action("Back", vm.BackCommand).Shown(nameof(vm.ShowBack)),
                    new Button { Command = vm.NextCommand }.With(b => b.SetBinding(Button.TextProperty, nameof(vm.NextButtonText))),
                    PageParts.Action("Skip the rest", vm.SkipRemainingCommand).Shown(nameof(vm.ShowSkipRemaining)))
                    .Shown(nameof(vm.ShowStepNav)))
        };
    }

    /// <summary>
    /// Skip setup awaits the skip command before calling this, so the skip's work has finished
    /// before the wizard is replaced, while Continue calls it directly.
    /// </summary>
    private static void ShowMain()
    {
        // Without a Shell nothing happens and the wizard stays on screen; with one, the dashboard
        // becomes the Shell's current item instead of being pushed above the wizard.
        if (Shell.Current is not null)
            Shell.Current.CurrentItem = new ShellContent { Title = "Dashboard", Content = new MainPage(), Route = "main" };
    }
}
