/*
 * Tests the vault end to end: creating and checking the unlock code, changing it, tamper checks on
 * sealed envelopes, edit permission, cloud backup and restore, and failed writes. Every test
 * except the envelope test builds a disposable AppHarness and gets its services with Get<T>. Most
 * of those tests call CreateVaultAsync first to start with a vault under AppHarness.Code. Tests
 * that check codes after a change lock the session before they verify.
 */
using System.Security.Cryptography;
using DeathNotice.Help;
using DeathNotice.Models;
using DeathNotice.Services;
using DeathNotice.ViewModels;

namespace DeathNotice.Tests;

public class VaultTests
{
    [Fact]
    public async Task A_created_code_verifies_a_wrong_one_does_not_and_the_hint_is_kept()
    {
        using var app = new AppHarness();
        var gate = app.Get<GateViewModel>();
        (gate.UnlockCode, gate.ConfirmCode, gate.Hint) = ("2468", "2468", " even digits ");
        await gate.CreateCommand.ExecuteAsync(null);
        var vault = app.Get<VaultService>();
        Assert.True(await vault.CodeAlreadyExistsAsync());
        // A different code must fail both through the async VerifyAsync and through the
        // synchronous ValidateUnlockCode.
        Assert.False(await vault.VerifyAsync("1357"));
        Assert.True(vault.ValidateUnlockCode("2468"));
        Assert.Equal("even digits", await vault.GetHintAsync());
    }

    [Fact]
    public async Task Changing_the_code_keeps_secrets_readable_and_retires_the_old_code()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        // The account is saved under the harness code, so reading it back after the change shows
        // that existing secrets stay readable under the new code.
        await app.Database.SaveAccountAsync(new AccountEntry { Title = "Bank", Category = "Banking", Password = "s3cret" });
        var vault = app.Get<VaultService>();
        await vault.ChangeUnlockCodeAsync("9999", "9999", "");
        // A new code that does not match its confirmation is refused with
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => vault.ChangeUnlockCodeAsync("1111", "2222", ""));
        // The session is locked before the old and new codes are compared.
        app.Get<SessionService>().Lock();
        Assert.False(await vault.VerifyAsync(AppHarness.Code));
        Assert.True(await vault.VerifyAsync("9999"));
        Assert.Equal("s3cret", (await app.Database.GetAccountsAsync()).Single().Password);
        // Password reads back in clear, but the plain text must not appear in PasswordEncrypted.
        Assert.DoesNotContain("s3cret", (await app.Database.GetAccountsAsync()).Single().PasswordEncrypted);
    }

    [Fact]
    public void A_changed_byte_in_an_envelope_fails_to_open()
    {
        var crypto = new VaultCryptoService();
        var key = crypto.DeriveKey("code", crypto.CreateSalt());
        var envelope = crypto.Seal(key, [1, 2, 3]);
        Assert.Equal([1, 2, 3], crypto.Open(key, envelope));
        // Flipping one bit at offset 14 must make Open throw a CryptographicException.
        envelope[14] ^= 0x01;
        Assert.ThrowsAny<CryptographicException>(() => crypto.Open(key, envelope));
        // A key derived from another code and a fresh salt must also fail to open an envelope
        // sealed with the first key.
        Assert.ThrowsAny<CryptographicException>(() => crypto.Open(crypto.DeriveKey("other", crypto.CreateSalt()), crypto.Seal(key, [1])));
    }

    [Fact]
    public async Task Edit_permission_follows_unlock_and_the_editing_lock()
    {
        using var app = new AppHarness();
        var session = app.Get<SessionService>();
        Assert.False(session.CanEdit);
        // With no vault yet, a request for edit access to vital contacts is refused.
        Assert.False(await session.RequestEditAccessAsync(SensitiveActionScope.VitalContacts));
        await app.CreateVaultAsync();
        // Creating the vault leaves the session in Edit state, as admin, at master level.
        Assert.True(session.CanEdit && session.IsAdmin && session.State == AccessState.Edit && session.User!.Level == LogInLevel.Master);
        // Turning on the editing lock removes edit access and drops the user to viewer level.
        session.SaveEditingLocked(true);
        Assert.False(await session.HasEditAccessAsync());
        Assert.Equal(LogInLevel.Viewer, session.User!.Level);
        await session.ClearAsync();
        // ClearAsync resets both the unlock state and the editing lock.
        Assert.False(session.IsUnlocked || session.EditingLocked);
    }

    [Fact]
    public async Task Cloud_backup_then_restore_brings_back_a_deleted_account()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        var db = app.Database;
        await db.SaveAccountAsync(new AccountEntry { Title = "Pension", Category = "Banking", Username = "jdoe" });
        var cloud = app.Get<CloudBackupService>();
        Assert.False(await cloud.HasConfiguredBackupAsync());
        Assert.True((await cloud.UploadCurrentBackupAsync()).Succeeded);
        // Single proves there is exactly one account, so the username that comes back after
        // deleting it can only come from the restore.
        await db.DeleteAccountEntryAsync((await db.GetAccountsAsync()).Single().Id);
        var check = await cloud.CheckAsync();
        // The property pattern needs a backup to be found and its key to match the current vault.
        Assert.True(check is { HasBackup: true, KeyMatches: true });
        Assert.True((await cloud.RestoreLatestBackupAsync()).Succeeded);
        Assert.Equal("jdoe", (await db.GetAccountsAsync()).Single().Username);
    }

    [Fact]
    public async Task A_code_change_whose_last_write_fails_keeps_the_old_code()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        // The trigger body aborts any write to the verifier setting, which makes the last write of
        // a code change fail.
        var failVerifier = $"ON AppSettings WHEN NEW.Key = '{VaultSettingsKeys.UnlockCodeVerifier}' BEGIN SELECT RAISE(ABORT, 'disk full'); END";
        // The triggers are added on a separate connection to the same database file, and that
        // connection is disposed before the vault writes.
        using (var db = new SQLite.SQLiteConnection(Data.GuidePaths.DatabasePath))
        {
            db.Execute($"CREATE TRIGGER FailInsert BEFORE INSERT {failVerifier}");
            db.Execute($"CREATE TRIGGER FailUpdate BEFORE UPDATE {failVerifier}");
        }
        var vault = app.Get<VaultService>();
        await Assert.ThrowsAsync<SQLite.SQLiteException>(() => vault.ChangeUnlockCodeAsync("5555", "5555", ""));
        app.Get<SessionService>().Lock();
        // After the failed change the original harness code still verifies.
        Assert.True(await vault.VerifyAsync(AppHarness.Code));
    }

    [Fact]
    public async Task A_backup_made_under_another_vault_does_not_match_or_restore()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        var cloud = app.Get<CloudBackupService>();
        await cloud.UploadCurrentBackupAsync();
        var vault = app.Get<VaultService>();
        // Clearing the code and creating the vault again with another code gives a vault whose key
        // does not match the earlier backup.
        await vault.ClearCodeAsync();
        await app.CreateVaultAsync("1212");
        Assert.False((await cloud.CheckAsync()).KeyMatches);
        Assert.False((await cloud.RestoreLatestBackupAsync()).Succeeded);
    }

    [Fact]
    public async Task A_wrong_code_at_the_gate_is_logged_and_refused()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        app.Get<SessionService>().Lock();
        var gate = app.Get<GateViewModel>();
        // PrepareCommand runs on the locked gate before the unlock attempt.
        await gate.PrepareCommand.ExecuteAsync(null);
        gate.UnlockCode = "0000";
        await gate.UnlockCommand.ExecuteAsync(null);
        Assert.Equal("Incorrect code.", gate.ErrorMessage);
        Assert.False(app.Get<SessionService>().IsUnlocked);
        // The newest access log entry records the refused attempt.
        Assert.Equal("CodeFailed", AccessLogService.Read()[^1].ActionType);
    }
}
