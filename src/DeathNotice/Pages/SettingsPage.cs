using DeathNotice.ViewModels;

namespace DeathNotice.Pages;

public sealed class SettingsPage : ContentPage
{
    /// <summary>
    /// Hosted as MainPage's Settings pane, this page never appears and its OnAppearing does not
    /// run; MainPage refreshes the pane itself.
    /// </summary>
    public SettingsPage(SettingsViewModel vm)
    {
        BindingContext = vm;
        Title = "Settings";
        // The region names are copied into a list, and both help labels are read once here. Later
        // changes to those values do not reach the page; only the editing-lock button's text is
        // bound.
        Content = new ScrollView
        {
            Content = PageParts.Stack(
                PageParts.Heading("Your notice"),
                PageParts.Field("Recipient name", nameof(vm.RecipientName)),
                PageParts.Field("Author name", nameof(vm.AuthorName)),
                PageParts.Field("Welcome title", nameof(vm.WelcomeTitle)),
                PageParts.Notes("Welcome message", nameof(vm.WelcomeMessage)),
                PageParts.Action("Save texts", vm.SaveProfileCommand),
                PageParts.Heading("Unlock code"),
                PageParts.Field("New code", nameof(vm.NewUnlockCode), password: true),
                PageParts.Field("Confirm new code", nameof(vm.ConfirmUnlockCode), password: true),
                PageParts.Field("Hint", nameof(vm.UnlockHint)),
                PageParts.Action("Change code", vm.ChangeUnlockCodeCommand),
                new Button { Command = vm.ToggleEditingLockCommand }.With(b => b.SetBinding(Button.TextProperty, nameof(vm.EditingLockButtonText))),
                new Picker { Title = "Phone region", ItemsSource = vm.PhoneRegionNames.ToList() }.With(p => p.SetBinding(Picker.SelectedItemProperty, nameof(vm.SelectedPhoneRegionName))),
                PageParts.Heading("Backups"),
                PageParts.Field("Install ID", nameof(vm.InstallIdText)),
                new Label { Text = vm.InstallIdHelpText, FontSize = 12 },
                PageParts.Action("Copy install ID", vm.CopyInstallIdCommand),
                PageParts.Text(nameof(vm.CloudStatusText)),
                new Label { Text = vm.CloudBackupHelpText, FontSize = 12 },
                PageParts.Row(PageParts.Action("Back up to cloud", vm.BackupToCloudCommand), PageParts.Action("Restore from cloud", vm.RestoreFromCloudCommand)),
                PageParts.Row(PageParts.Action("Contacts", vm.OpenContactsCommand), PageParts.Action("Categories", vm.OpenCategoriesCommand)),
                PageParts.Action("Erase this notice", vm.EraseLocalGuideCommand))
        };
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ((SettingsViewModel)BindingContext).RefreshCommand.Execute(null);
    }
}
