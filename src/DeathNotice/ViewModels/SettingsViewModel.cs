/*
 * Backs the settings screen by copying stored guide settings into bindable properties and writing
 * user edits back to the database, the vault, the session and secure storage. ApplySettings fills
 * the properties while raising a loading flag, so the change handlers for phone region and install
 * ID don't write those values straight back. Cloud backup, restore and the status check go through
 * CloudBackupService, and each of these ends by re-reading the remote status for display. Commands
 * report success through DialogService and catch failures to show them there instead of letting
 * them escape.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeathNotice.Data;
using DeathNotice.Models;
using DeathNotice.Pages;
using DeathNotice.Services;
using DeathNotice.Resources.Strings;

namespace DeathNotice.ViewModels;

public partial class SettingsViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly VaultService _vault;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;

    private static void ShowGate()
    {
        MainPage.ShowHelpPopup(Resources.Strings.AppResources.Menu_SettingsHelpTitle,Resources.Strings.AppResources.Menu_SettingsHelpBody,"🔒");
    }
    private readonly DataBackupService _backup;
    private readonly CloudBackupService _cloud;
    private readonly BrandService _brand;

    /// <summary>
    /// Can read the static _localization declared further down because static fields are set before
    /// any instance field initializer runs.
    /// </summary>
    private readonly IReadOnlyList<string> _phoneRegionNames =
       PhoneRegions.All.Select(r => _localization.GetPhoneRegionName(r.Code)).ToList();

    public IReadOnlyList<string> PhoneRegionNames => _phoneRegionNames;

    public SettingsViewModel(
        AppDatabase database,
        VaultService vault,
        SessionService session,
        DialogService dialogs,
        DataBackupService backup,
        CloudBackupService cloud,
        BrandService brand)
    {
        _database = database;
        _vault = vault;
        _session = session;
        _dialogs = dialogs;
        _backup = backup;
        _cloud = cloud;
        _brand = brand;
    }

    /// <summary>
    /// Shown as fixed English text rather than through AppResources.
    /// </summary>
    public string InstallIdHelpText => "Cloud backup is per device, not per user: save this ID and enter it again on the new phone to restore. If you reinstall without it, your backup cannot be found.";
    public string CloudBackupHelpText => "Encrypted with your unlock code. Saving replaces the previous backup; restoring loads it.";

    public string EditingLockButtonText =>
        EditingLocked ? ("🔓 " + AppResources.Action_UnlockEditing) : ("🔒 " + AppResources.Action_LockEditing);

    [ObservableProperty] private string recipientName = string.Empty;
    [ObservableProperty] private string authorName = string.Empty;
    [ObservableProperty] private string welcomeTitle = string.Empty;
    [ObservableProperty] private string welcomeMessage = string.Empty;
    [ObservableProperty] private string unlockHint = string.Empty;
    [ObservableProperty] private string newUnlockCode = string.Empty;
    [ObservableProperty] private string confirmUnlockCode = string.Empty;
    [ObservableProperty] private bool editingLocked;
    /// <summary>
    /// Starting value until ApplySettings replaces it with the name for the stored region code.
    /// </summary>
    [ObservableProperty] private string selectedPhoneRegionName = "السعودية";

    /// <summary>
    /// Raised by ApplySettings so that the region and install ID change handlers skip their side
    /// effects while values are loaded from storage.
    /// </summary>
    private bool _loadingSettings;

    partial void OnWelcomeTitleChanged(string value)
    {
        // Every change to the welcome title resets the resource culture to the localization
        // manager's current culture.
        AppResources.Culture = _localization.CurrentCulture;
    }

    partial void OnEditingLockedChanged(bool value)
    {
        // EditingLockButtonText is computed, so it gets no change notice of its own and has to be
        // raised here.
        OnPropertyChanged(nameof(EditingLockButtonText));
    }

    partial void OnSelectedPhoneRegionNameChanged(string value)
    {
        if (_loadingSettings) return;
        // Matches on the localized display name, ignoring case, so the picker's text must equal
        // what GetPhoneRegionName returns for some region; an unmatched name falls back to the
        // United States region.
        var region = PhoneRegions.All.FirstOrDefault(r =>
            string.Equals(_localization.GetPhoneRegionName(r.Code), value, StringComparison.OrdinalIgnoreCase))
            ?? PhoneRegions.UnitedStatesRegion;

        _vault.UpdatePhoneRegion(region.Code);

        OnPropertyChanged(nameof(SelectedPhoneRegionName));
        // Starts the status check without awaiting it; RefreshCloudStatusAsync catches its own
        // exceptions and shows them in the status text.
        RefreshCloudStatusDisplay();
    }

    [ObservableProperty] private string installIdText = string.Empty;
    [ObservableProperty] private bool hasRemoteBackup;
    [ObservableProperty] private string cloudStatusText = string.Empty;

    /// <summary>An install ID typed over the shown one names the cloud backup from then on.</summary>
    partial void OnInstallIdTextChanged(string value)
    {
        // Blank input is ignored, and the rest is trimmed, so an entry of "  abc  " is stored as
        // "abc"; the save runs without being awaited.
        if (!_loadingSettings && !string.IsNullOrWhiteSpace(value))
            _ = UseInstallIdAsync(value.Trim());
    }

    private async Task UseInstallIdAsync(string installId)
    {
        // Writes under the same key that EraseLocalGuideAsync removes, then rechecks the cloud so
        // the status reflects the backup found under the new ID.
        await SecureStorage.Default.SetAsync(AppInstallIdService.KeyInstallId, installId);
        await RefreshCloudStatusAsync();
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        ApplySettings(await _database.GetSettingsAsync());
        await RefreshCloudStatusAsync();
    }

    [RelayCommand]
    private async Task CopyInstallIdAsync()
    {
        await Clipboard.SetTextAsync(InstallIdText);
        _dialogs.ShowMessage(AppResources.Common_Success, AppResources.Message_Copied);
    }

    [RelayCommand]
    private async Task BackupToCloudAsync()
    {
        try
        {
            // Backs up the settings as stored in the database, not any unsaved edits still sitting
            // in the bound fields.
            var settings = await _database.GetSettingsAsync();
            await _cloud.BackupAsync(settings);
            await RefreshCloudStatusAsync();
        }
        catch (Exception ex)
        {
            _dialogs.ShowError(ex);
        }
    }
    [RelayCommand]
    private async Task RestoreFromCloudAsync()
    {
        try
        {
            var confirmed = await _dialogs.ShowQuestionAsync(AppResources.Common_Confirm, AppResources.Message_CloudRestoreConfirm);
            if (!confirmed) return;

            // Waits 400 ms after the confirmation closes before the restore starts.
            await Task.Delay(400);

            var result = await _cloud.RestoreAsync();

            // Settings are read back from the database after the restore, and the language,
            // notification schedule and screen fields are all set from that copy.
            var settings = await _database.GetSettingsAsync();
            ApplySettings(settings);
            _localization.Apply(settings.DisplayLanguage, forceRestartPage: false);
            _notificationScheduler.Schedule(settings.NotificationsEnabled);
            _vault.PurgeUnlockHashFile();

            // Looks the result key up in the resource set for the current culture; if no string is
            // found, the raw key itself is shown as the message.
            var names = AppResources.ResourceManager.GetResourceSet(AppResources.Culture, true, true);
            var translated = names?.GetString(result.MessageKey);
            var message = translated ?? result.MessageKey;
            if (result.BackupUpdatedAtUtc is DateTime backupTime)
            {
                // Marks the time as UTC whatever Kind it came with, so ToLocalTime always shifts
                // it, then shows it to the minute.
                var localTime = DateTime.SpecifyKind(backupTime, DateTimeKind.Utc).ToLocalTime();
                message += $" {AppResources.Message_BackupUpdatedSuffix}: {localTime:yyyy-MM-dd HH:mm}.";
            }

            _dialogs.ShowMessage(AppResources.Message_CloudDone, message);
            await RefreshCloudStatusAsync();
        }
        catch (Exception ex)
        {
            _dialogs.ShowError(ex);
        }
    }

    private async Task RefreshCloudStatusAsync()
    {
        try
        {
            var status = await _cloud.CheckAsync();
            HasRemoteBackup = status.HasBackup;

            // A backup whose key matches shows its app version, or "-" if none, plus its time; a
            // backup made under a different code shows only the time; anything else reads as no
            // backup.
            CloudStatusText = status switch
            {
                { HasBackup: true, KeyMatches: true } =>
                    string.Format(AppResources.CloudStatus_BackupFoundUpdatedOnFormat, status.LastBackupAppVersion ?? "-", status.UpdatedAtUtc!.Value.ToLocalTime()),
                { HasBackup: true, KeyMatches: false } =>
                    string.Format(AppResources.CloudStatus_BackupFoundDiffCode, status.UpdatedAtUtc!.Value.ToLocalTime()),
                _ => AppResources.CloudStatus_NoBackup,
            };
        }
        catch (Exception ex)
        {
            // A failed check clears the remote flag and puts the exception message after a fixed
            // prefix.
            HasRemoteBackup = false;
            CloudStatusText = AppResources.CloudStatus_CheckFailedPrefix + ex.Message;
        }
    }

    [RelayCommand]
    private async Task EraseLocalGuideAsync()
    {
        try
        {
            // Erasing needs two confirmations in a row; declining either one returns with nothing
            // deleted.
            var firstProceed = await _dialogs.ShowQuestionAsync(AppResources.Message_EraseDataButton, AppResources.Message_LocalEraseConfirmFirst);
            if (!firstProceed) return;

            var secondProceed = await _dialogs.ShowQuestionAsync(AppResources.Message_FinalConfirmTitle, AppResources.Message_LocalEraseConfirmSecond);
            if (!secondProceed) return;

            // حذف جميع البيانات (جهات الاتصال + الجنائز) ورمز الفتح
            var contacts = await _database.GetContactsAsync();
            foreach (var c in contacts)
            {
                // Deletes contacts one id at a time; an exception partway leaves the later
                // contacts, the accounts and the stored code in place and goes to ShowError.
                await _database.DeleteContactAsync(c.Id);
            }

            var accounts = await _database.GetAccountsAsync();
            foreach (var account in accounts)
            {
                await _database.DeleteAccountEntryAsync(account.Id);
            }

            await _session.ClearAsync();
            _vault.ClearStoredCode();

            // Removes the stored install ID, so later cloud calls no longer point at the earlier
            // backup under that key.
            SecureStorage.Default.Remove(AppInstallIdService.KeyInstallId);

            // Fresh defaults are applied under the loading flag, so the region and install ID
            // handlers don't write them back.
            ApplySettings(new GuideSettings());

            _dialogs.ShowMessage(AppResources.Message_LocalEraseDoneTitle, AppResources.Message_LocalEraseDoneBody);
        }
        catch (Exception ex)
        {
            _dialogs.ShowError(ex);
        }
    }

    [RelayCommand]
    private async Task SaveProfileAsync()
    {
        try
        {
            var settings = await _database.GetSettingsAsync();
            // Only these four fields are overwritten, and each is trimmed; the rest of the stored
            // settings are kept as read.
            settings.RecipientName = RecipientName.Trim();
            settings.AuthorName = AuthorName.Trim();
            settings.WelcomeTitle = WelcomeTitle.Trim();
            settings.WelcomeMessage = WelcomeMessage.Trim();
            await _database.SaveSettingsAsync(settings);
            // Re-applying pushes the trimmed values back into the bound fields.
            ApplySettings(settings);
            _dialogs.ShowMessage(AppResources.Common_Success, AppResources.Message_MessageSettingsSaved);
            _brand.ApplyToChrome();
        }
        catch (Exception ex)
        {
            _dialogs.ShowError(ex);
        }
    }

    [RelayCommand]
    private async Task ToggleEditingLockAsync()
    {
        if (EditingLocked)
        {
            var code = await _dialogs.ShowPromptAsync(AppResources.Action_UnlockEditing, AppResources.Message_EnterToUnlock, isPassword: true);
            // A null prompt result means the dialog was cancelled, which leaves the lock
            // unchanged.
            if (code is null) return;
            if (!_vault.ValidateUnlockCode(code))
            {
                _dialogs.ShowMessage(AppResources.Message_RecordError, AppResources.Message_IncorrectUnlockCode);
                return;
            }
            // The session value is saved before the property is set, and setting the property
            // triggers the button text refresh.
            _session.SaveEditingLocked(false);
            EditingLocked = false;
        }
        else
        {
            var confirmed = await _dialogs.ShowQuestionAsync(AppResources.Common_Confirm, AppResources.Message_LockConfirmation);
            if (!confirmed) return;
            _session.SaveEditingLocked(true);
            EditingLocked = true;
        }

        _dialogs.ShowMessage(AppResources.Message_DoneGeneric, EditingLocked ? AppResources.Message_EditingLockedMsg : AppResources.Message_EditingUnlockedMsg);
    }

    [RelayCommand]
    private async Task ChangeUnlockCodeAsync()
    {
        try
        {
            // The vault receives the code, its confirmation and the hint; the two code fields are
            // cleared only if it returns without throwing, so a rejected entry stays in the boxes.
            await _vault.ChangeUnlockCodeAsync(NewUnlockCode, ConfirmUnlockCode, UnlockHint);
            NewUnlockCode = string.Empty;
            ConfirmUnlockCode = string.Empty;
            _dialogs.ShowMessage(AppResources.Message_CodeChanged, AppResources.Message_NewCodeChanged);
        }
        catch (Exception ex)
        {
            _dialogs.ShowError(ex);
        }
    }

    [RelayCommand] private Task OpenContactsAsync() => Shell.Current.GoToAsync(AppRoutes.Contacts);
    [RelayCommand] private Task OpenCategoriesAsync() => Shell.Current.GoToAsync(AppRoutes.Categories);

    /// <summary>
    /// Shared by every instance, and reached from the region list initializer and the change
    /// handlers.
    /// </summary>
    private static readonly LocalizationResourceManager _localization = LocalizationResourceManager.Instance;
    /// <summary>
    /// Each view model builds its own scheduler, which the restore uses to reschedule
    /// notifications.
    /// </summary>
    private readonly NotificationScheduler _notificationScheduler = new();

    private void ApplySettings(GuideSettings settings)
    {
        // Every property set below passes through its generated change handler while this flag is
        // up.
        _loadingSettings = true;
        RecipientName = settings.RecipientName;
        AuthorName = settings.AuthorName;
        WelcomeTitle = settings.WelcomeTitle;
        WelcomeMessage = settings.WelcomeMessage;
        EditingLocked = _session.EditingLocked;
        UnlockHint = settings.UnlockHint;
        // A missing region code falls back to PhoneRegions.DefaultCode before the display name is
        // looked up.
        SelectedPhoneRegionName = _localization.GetPhoneRegionName(settings.PhoneRegionCode ?? PhoneRegions.DefaultCode);
        // Blocks the calling thread until the install ID lookup finishes.
        InstallIdText = AppInstallIdService.GetInstallIdAsync().GetAwaiter().GetResult();
        _loadingSettings = false;
    }

    /// <summary>
    /// Wraps the async check in a synchronous call for use from a property change handler.
    /// </summary>
    private void RefreshCloudStatusDisplay() => _ = RefreshCloudStatusAsync();
}
