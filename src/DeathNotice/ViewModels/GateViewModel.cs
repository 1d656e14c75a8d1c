/*
 * Runs the unlock gate. It works out whether a code must be created or entered, checks the code
 * against the vault, and then sends the user to the setup wizard, the dashboard or a rebuilt
 * shell. PrepareAsync sets IsSetupMode, StoredHint and CanRestoreFromCloud from stored state, and
 * the other commands read the code fields bound from the view. Unlock, reset and cloud restore
 * each check the code with the vault before acting, and each logs a failed check. Creating a code
 * unlocks the session with a new random key, unlock and restore start a session, and reset stops
 * it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeathNotice.Data;
using DeathNotice.Help;
using DeathNotice.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace DeathNotice.ViewModels {
    public partial class GateViewModel : BaseViewModel {
        /// <summary>
        /// These services come in through the constructor and, being readonly, are never
        /// reassigned.
        /// </summary>
        private readonly AppDatabase _database;
        private readonly VaultService _vault;
        private readonly DataBackupService _backup;
        private readonly SessionService _session;
        private readonly CloudBackupService _cloud;
        private readonly DialogService _dialogs;
        private readonly BrandService _brand;

        [ObservableProperty]
        private bool isSetupMode;

        [ObservableProperty]
        private bool isResetWarningVisible;

        /// <summary>
        /// One entry field is shared by creation, unlock, reset confirmation and cloud restore, so
        /// text typed for one of them stays in place for the others.
        /// </summary>
        [ObservableProperty]
        private string unlockCode;

        [ObservableProperty]
        private string confirmCode;

        [ObservableProperty]
        private string hint;

        [ObservableProperty]
        private string storedHint;

        [ObservableProperty]
        private string errorMessage;

        /// <summary>
        /// Only PrepareAsync sets this, from whether a cloud backup is configured, and it does so
        /// in both setup and unlock mode.
        /// </summary>
        [ObservableProperty]
        private bool canRestoreFromCloud;

        [ObservableProperty]
        private string brandName;

        public bool HasStoredHint => !string.IsNullOrWhiteSpace(this.StoredHint);

        public bool HasError => !string.IsNullOrWhiteSpace(this.ErrorMessage);

        public GateViewModel(AppDatabase database, VaultService vault, DataBackupService backup, SessionService session, CloudBackupService cloud, DialogService dialogs, BrandService brand) {
            this._database = database;
            this._vault = vault;
            this._backup = backup;
            this._session = session;
            this._cloud = cloud;
            this._dialogs = dialogs;
            this._brand = brand;
            // The view starts in setup mode until PrepareAsync finds a stored code, and every
            // string starts empty so the whitespace checks and bindings never see null.
            this.isSetupMode = true;
            this.isResetWarningVisible = false;
            this.unlockCode = string.Empty;
            this.confirmCode = string.Empty;
            this.hint = string.Empty;
            this.storedHint = string.Empty;
            this.errorMessage = string.Empty;
            this.brandName = string.Empty;
        }

        /// <summary>
        /// HasStoredHint is computed, so a change to it must be raised here, or views bound to it
        /// would keep their old value.
        /// </summary>
        partial void OnStoredHintChanged(string value) {
            this.OnPropertyChanged(nameof(this.HasStoredHint));
        }

        partial void OnErrorMessageChanged(string value) {
            this.OnPropertyChanged(nameof(this.HasError));
        }

        [RelayCommand]
        private async Task PrepareAsync() {
            this.ErrorMessage = string.Empty;

            // When a code exists the view switches to unlock mode, and a null hint becomes empty
            // so that HasStoredHint is false.
            if (await this._vault.CodeAlreadyExistsAsync()) {
                this.IsSetupMode = false;
                this.StoredHint = await this._vault.GetHintAsync() ?? string.Empty;
            }
            else {
                this.IsSetupMode = true;
                this.StoredHint = string.Empty;
            }

            this.CanRestoreFromCloud = await this._cloud.HasConfiguredBackupAsync();
        }

        [RelayCommand]
        private async Task CreateAsync() {
            this.ErrorMessage = string.Empty;

            // Whitespace-only input counts as missing, so "   " in either field stops creation
            // here.
            if (string.IsNullOrWhiteSpace(this.UnlockCode) || string.IsNullOrWhiteSpace(this.ConfirmCode)) {
                this.ErrorMessage = "Enter and confirm your unlock code.";
                return;
            }

            // Ordinal comparison is case-sensitive, so "Abc1" and "abc1" are rejected as a
            // mismatch.
            if (!string.Equals(this.UnlockCode, this.ConfirmCode, StringComparison.Ordinal)) {
                this.ErrorMessage = "Codes do not match.";
                return;
            }

            // The session is unlocked with a new random key of VaultCryptoService.KeySize bytes
            // before the code and hint are written to the vault.
            this._session.Unlock(System.Security.Cryptography.RandomNumberGenerator.GetBytes(VaultCryptoService.KeySize));
            await this._vault.CreateInitialUnlockCodeAsync(this.UnlockCode, this.Hint);
            // After the code is stored, the setup is marked as not deferred and the setup flags
            // are cleared, and only then does the wizard open.
            await this._vault.MarkSetupDeferredAsync(false);
            await this._vault.ClearSetupFlagsAsync();
            ShowSetupWizard();
        }

        [RelayCommand]
        private async Task UnlockAsync() {
            this.ErrorMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(this.UnlockCode)) {
                this.ErrorMessage = "Enter your unlock code.";
                return;
            }

            // A wrong code is logged as CodeFailed and leaves the typed code in the field.
            if (!await this._vault.VerifyAsync(this.UnlockCode)) {
                await AccessLogService.RecordAsync(new AccessLogModel {
                    LoggedOnUtc = DateTimeOffset.UtcNow,
                    ActionType = "CodeFailed",
                    Details = "Incorrect unlock code"
                });
                this.ErrorMessage = "Incorrect code.";
                return;
            }

            // The session starts and the dashboard opens before the setup flags are cleared and
            // the unlock is logged, so the user has already left the gate if either later await
            // throws.
            this._session.StartSession();
            ShowShell();
            await this._vault.ClearSetupFlagsAsync();
            await AccessLogService.RecordAsync(new AccessLogModel {
                LoggedOnUtc = DateTimeOffset.UtcNow,
                ActionType = "Unlock",
                Details = "Manual unlock"
            });
        }

        [RelayCommand]
        private void ShowResetWarning() {
            // The typed code is kept, so the same field serves as the reset confirmation.
            this.IsResetWarningVisible = true;
            this.ErrorMessage = string.Empty;
        }

        [RelayCommand]
        private void CancelReset() {
            this.IsResetWarningVisible = false;
            // Cancelling clears the code, so a code typed for the reset is not left in the field.
            this.UnlockCode = string.Empty;
            this.ErrorMessage = string.Empty;
        }

        [RelayCommand]
        private async Task ConfirmResetAsync() {
            this.ErrorMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(this.UnlockCode)) {
                this.ErrorMessage = "Enter your unlock code to confirm reset.";
                return;
            }

            if (!await this._vault.VerifyAsync(this.UnlockCode)) {
                await AccessLogService.RecordAsync(new AccessLogModel {
                    LoggedOnUtc = DateTimeOffset.UtcNow,
                    ActionType = "ResetFailed",
                    Details = "Incorrect code during reset"
                });
                this.ErrorMessage = "Incorrect code.";
                return;
            }

            // The destructive reset is reached only after the code has been checked.
            await this.ResetDatabaseSafelyAsync();
        }

        /// <summary>
        /// The reset has two phases. First comes a best-effort cloud upload whose outcome, thrown
        /// exceptions included, only builds the notice text, so the local reset goes ahead even
        /// when the upload fails. For example, a successful status with Details "ok" gives "Cloud
        /// snapshot uploaded before reset. ok".
        /// </summary>
        private async Task ResetDatabaseSafelyAsync() {
            string backupInfo = string.Empty;

            try {
                CloudBackupStatus cloudStatus = await this._cloud.UploadCurrentBackupAsync();
                if (cloudStatus.Succeeded) {
                    string detailText = string.IsNullOrWhiteSpace(cloudStatus.Details) ? string.Empty : $" {cloudStatus.Details}";
                    backupInfo = $"Cloud snapshot uploaded before reset.{detailText}";
                }
                else {
                    backupInfo = $"Cloud snapshot was not uploaded before reset ({cloudStatus.Summary}).";
                }
            }
            catch (Exception) {
                backupInfo = "Cloud snapshot upload failed before reset.";
            }

            // The second phase clears the database, then the stored code, then the session, and
            // finally hides the warning. In both the success path and the failure path the
            // window's shell is rebuilt.
            try {
                await this._database.ResetDatabaseAsync();
                await this._vault.ClearCodeAsync();
                this._session.StopSession();
                this.IsResetWarningVisible = false;
                // The notice is saved under ResetNoticeKey in secure storage, with a note that no
                // cloud backup files were changed.
                await SecureStorage.Default.SetAsync(AppConstants.ResetNoticeKey, $"{backupInfo} No cloud backup files were changed.");
                ResetAppShell();
            }
            catch (Exception ex) {
                LogService.LogException("ResetDatabaseSafelyAsync", ex);
                ResetAppShell();
                this.ErrorMessage = "Reset failed. See HelpLog.txt in the Downloads area.";
            }
        }

        /// <summary>
        /// Swaps the Shell's current item for a new setup page under the route "main", and does
        /// nothing when there is no current Shell.
        /// </summary>
        private static void ShowSetupWizard() {
            if (Shell.Current is not null) {
                Shell.Current.CurrentItem = new ShellContent {
                    Title = "Setup",
                    Content = new SetupWizardPage(),
                    Route = "main"
                };
            }
        }

        /// <summary>
        /// Swaps the current item for a new dashboard page under the same "main" route as the
        /// wizard, and does nothing when there is no current Shell.
        /// </summary>
        private static void ShowShell() {
            if (Shell.Current is not null) {
                Shell.Current.CurrentItem = new ShellContent {
                    Title = "Dashboard",
                    Content = new Pages.MainPage(),
                    Route = "main"
                };
            }
        }

        /// <summary>
        /// Replaces the first window's page with a new AppShell, which rebuilds navigation from the
        /// start, and does nothing when there is no window.
        /// </summary>
        private static void ResetAppShell() {
            if (Application.Current?.Windows.FirstOrDefault() is { } window) {
                window.Page = new AppShell();
            }
        }

        [RelayCommand]
        private async Task RestoreFromCloudAsync() {
            this.ErrorMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(this.UnlockCode)) {
                this.ErrorMessage = "Enter your unlock code before restoring from cloud.";
                return;
            }

            if (!await this._vault.VerifyAsync(this.UnlockCode)) {
                await AccessLogService.RecordAsync(new AccessLogModel {
                    LoggedOnUtc = DateTimeOffset.UtcNow,
                    ActionType = "RestoreFailed",
                    Details = "Incorrect code during cloud restore"
                });
                this.ErrorMessage = "Incorrect code.";
                return;
            }

            // The restore is given the unlock code itself. A failed restore shows its summary as
            // the error and adds no access log entry.
            CloudBackupStatus status = await this._cloud.RestoreLatestBackupAsync(this.UnlockCode);
            if (!status.Succeeded) {
                this.ErrorMessage = status.Summary;
                return;
            }

            // A successful restore starts a session, opens the dashboard and then logs
            // RestoreSuccess, but unlike UnlockAsync it does not clear the setup flags.
            this._session.StartSession();
            ShowShell();
            await AccessLogService.RecordAsync(new AccessLogModel {
                LoggedOnUtc = DateTimeOffset.UtcNow,
                ActionType = "RestoreSuccess",
                Details = "Restored local SQLite database from cloud backup"
            });
        }
    }
}
