namespace DeathNotice.Pages;

using DeathNotice.ViewModels;
using DeathNotice.Components;
using DeathNotice.Services;
using Microsoft.Maui.Controls;

public class GatePage : ContentPage
{
    public GatePage()
    {
        InitializeComponent();
    }

    public GatePage(GateViewModel viewModel) : this()
    {
        BindingContext = viewModel;
        Title = "Death Notice";
        // One page serves two modes. In setup mode only the confirm, hint and create controls
        // show. Otherwise one stack with unlock, restore and reset is shown through the inverse
        // binding. Reset takes two steps: its button hides while the warning shows, and the
        // confirm relies on the unlock code typed above.
        Content = new ScrollView
        {
            Content = PageParts.Stack(
                PageParts.Heading("Death Notice"),
                new Label { Text = "Choose an unlock code for your notice." }.Shown(nameof(GateViewModel.IsSetupMode)),
                new Label { Text = "Enter your unlock code." }.Shown(nameof(GateViewModel.IsSetupMode), inverse: true),
                PageParts.Field("Unlock code", nameof(GateViewModel.UnlockCode), password: true),
                PageParts.Field("Confirm code", nameof(GateViewModel.ConfirmCode), password: true).Shown(nameof(GateViewModel.IsSetupMode)),
                PageParts.Field("Hint (optional)", nameof(GateViewModel.Hint)).Shown(nameof(GateViewModel.IsSetupMode)),
                PageParts.Text(nameof(GateViewModel.StoredHint)).Shown(nameof(GateViewModel.HasStoredHint)),
                PageParts.Text(nameof(GateViewModel.ErrorMessage)).Shown(nameof(GateViewModel.HasError)),
                PageParts.Action("Create code", viewModel.CreateCommand).Shown(nameof(GateViewModel.IsSetupMode)),
                PageParts.Stack(
                    PageParts.Action("Unlock", viewModel.UnlockCommand),
                    PageParts.Action("Restore from cloud", viewModel.RestoreFromCloudCommand).Shown(nameof(GateViewModel.CanRestoreFromCloud)),
                    PageParts.Action("Reset…", viewModel.ShowResetWarningCommand).Shown(nameof(GateViewModel.IsResetWarningVisible), inverse: true),
                    PageParts.Stack(
                        new Label { Text = "Reset erases this notice. Enter your unlock code above to confirm." },
                        PageParts.Action("Confirm reset", viewModel.ConfirmResetCommand),
                        PageParts.Action("Cancel reset", viewModel.CancelResetCommand)).Shown(nameof(GateViewModel.IsResetWarningVisible)))
                .Shown(nameof(GateViewModel.IsSetupMode), inverse: true))
        };
    }

    /// <summary>
    /// PrepareCommand runs on every appearance, not only the first.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        ((GateViewModel)BindingContext).PrepareCommand.Execute(null);
    }
    
    private void InitializeComponent()
    {
        SetDynamicResource(Microsoft.Maui.Controls.ContentPage.BackgroundColorProperty, "ColorDefaultCell");
    }
}
