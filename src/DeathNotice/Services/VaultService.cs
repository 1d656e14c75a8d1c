using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using DeathNotice.Help;
using DeathNotice.Models;

#pragma warning disable CA1863
namespace DeathNotice.Services;

/// <summary>
/// Orchestrates the unlock lifecycle: validating a code against stored verifiers,
/// creating the first code, and changing codes (which must re-wrap the Data Key).
/// </summary>
public sealed class VaultService
{
    private readonly DeathNotice.Data.AppDatabase _database;
    private readonly VaultCryptoService _crypto;
    private readonly SessionService _session;

    public VaultService(DeathNotice.Data.AppDatabase database, VaultCryptoService crypto, SessionService session)
    {
        _database = database;
        _crypto = crypto;
        _session = session;
        // Gives the database the encrypt and decrypt delegates, so stored secrets use the
        // session's data key.
        _database.SealSecret = SealText;
        _database.OpenSecret = OpenText;
    }

    /// <summary>Is there an Unlock Code saved to verify against? The path the app takes on most days.</summary>
    public async Task<bool> CodeAlreadyExistsAsync()
    {
        return await _database.GetSettingAsync(VaultSettingsKeys.UnlockCodeVerifier) is not null;
    }

    /// <summary>
    /// Creates the very first Unlock Code. Only reachable when no existing protected data can be read,
    /// and even then the app asks the user to type a name confirming the overwrite before calling this.
    /// </summary>
    public async Task CreateInitialUnlockCodeAsync(string newUnlockCode, string? hint)
    {
        var salt = _crypto.CreateSalt();
        var derived = _crypto.DeriveKey(newUnlockCode, salt);

        // _session.DataKey throws while locked, so a data key must already be in the session.
        var wrappedDataKey = _crypto.Seal(derived, _session.DataKey);
        // The verifier is a fixed plaintext sealed under the derived key; opening it without an
        // error proves the code.
        var verifier = _crypto.Seal(derived, new byte[] { 0x56, 0x41, 0x55, 0x4C, 0x54 });

        // These are four separate writes, not the single transaction used by
        // ChangeUnlockCodeAsync.
        await _database.SetSettingAsync(VaultSettingsKeys.UnlockCodeSalt, Convert.ToBase64String(salt));
        await _database.SetSettingAsync(VaultSettingsKeys.UnlockCodeWrappedDataKey, Convert.ToBase64String(wrappedDataKey));
        await _database.SetSettingAsync(VaultSettingsKeys.UnlockCodeVerifier, Convert.ToBase64String(verifier));
        await _database.SetSettingAsync(VaultSettingsKeys.UnlockCodeHint, hint?.Trim() ?? "");
    }

    public async Task ChangeUnlockCodeAsync(string unlockCode, string? hint)
    {
        // A new salt on every change means the same code typed again still derives a different
        // key.
        var salt = _crypto.CreateSalt();
        var derived = _crypto.DeriveKey(unlockCode, salt);

        // The data key itself stays the same and only its wrapping changes, so existing encrypted
        // values still open.
        var wrappedDataKey = _crypto.Seal(derived, _session.DataKey);
        var verifier = _crypto.Seal(derived, new byte[] { 0x56, 0x41, 0x55, 0x4C, 0x54 });

        // One transaction: the salt, wrapped key and verifier are stored together or not at all.
        await _database.SetSettingsAsync(
            (VaultSettingsKeys.UnlockCodeSalt, Convert.ToBase64String(salt)),
            (VaultSettingsKeys.UnlockCodeWrappedDataKey, Convert.ToBase64String(wrappedDataKey)),
            (VaultSettingsKeys.UnlockCodeVerifier, Convert.ToBase64String(verifier)),
            (VaultSettingsKeys.UnlockCodeHint, hint?.Trim() ?? ""));
    }

    public Task<string?> GetHintAsync() => _database.GetSettingAsync(VaultSettingsKeys.UnlockCodeHint);

    /// <summary>Opens the verifier with the code's key, unwraps the data key and unlocks the session. A wrong code returns false.</summary>
    public async Task<bool> VerifyAsync(string code)
    {
        var salt = await _database.GetSettingAsync(VaultSettingsKeys.UnlockCodeSalt);
        var verifier = await _database.GetSettingAsync(VaultSettingsKeys.UnlockCodeVerifier);
        var wrapped = await _database.GetSettingAsync(VaultSettingsKeys.UnlockCodeWrappedDataKey);
        // A missing setting or an empty code returns a plain false rather than an error.
        if (salt is null || verifier is null || wrapped is null || string.IsNullOrEmpty(code))
            return false;
        try
        {
            var derived = _crypto.DeriveKey(code, Convert.FromBase64String(salt));
            // Opened only to test the code; a wrong key throws here before the data key is
            // unwrapped.
            _crypto.Open(derived, Convert.FromBase64String(verifier));
            // The session unlocks only after both envelopes have opened.
            _session.Unlock(_crypto.Open(derived, Convert.FromBase64String(wrapped)));
            return true;
        }
        catch (CryptographicException)
        {
            // Only cryptographic failures count as a wrong code; malformed Base64 in a setting
            // throws FormatException to the caller.
            return false;
        }
    }

    /// <summary>
    /// Blocking wrapper; Task.Run keeps the awaits off the caller's synchronization context.
    /// </summary>
    public bool ValidateUnlockCode(string code) => Task.Run(() => VerifyAsync(code)).GetAwaiter().GetResult();

    /// <summary>Checks the new code and its confirmation, then re-wraps the same data key under the new code.</summary>
    public async Task ChangeUnlockCodeAsync(string newCode, string confirmCode, string hint)
    {
        if (string.IsNullOrWhiteSpace(newCode))
            throw new InvalidOperationException("Enter a new unlock code.");
        // Ordinal comparison, so case and every character must match exactly.
        if (!string.Equals(newCode, confirmCode, StringComparison.Ordinal))
            throw new InvalidOperationException("The new codes do not match.");
        // Calls the two-argument overload above.
        await ChangeUnlockCodeAsync(newCode, hint);
    }

    public async Task ClearCodeAsync()
    {
        // Includes the verifier, which is the setting CodeAlreadyExistsAsync checks.
        foreach (var key in new[] { VaultSettingsKeys.UnlockCodeSalt, VaultSettingsKeys.UnlockCodeVerifier, VaultSettingsKeys.UnlockCodeWrappedDataKey, VaultSettingsKeys.UnlockCodeHint })
            await _database.SetSettingAsync(key, null);
    }

    public void ClearStoredCode() => Task.Run(ClearCodeAsync).GetAwaiter().GetResult();

    /// <summary>The code's verifier lives only in the database, which a restore has just replaced: nothing else holds it.</summary>
    public void PurgeUnlockHashFile()
    {
    }

    /// <summary>
    /// Stored as "true" or cleared with null; nothing here ever writes "false".
    /// </summary>
    public Task MarkSetupDeferredAsync(bool deferred) => _database.SetSettingAsync(VaultSettingsKeys.SetupDeferred, deferred ? "true" : null);

    public Task ClearSetupFlagsAsync() => _database.SetSettingAsync(VaultSettingsKeys.SetupDeferred, null);

    public Task MarkSetupCompleteAsync() => _database.SetSettingAsync(VaultSettingsKeys.SetupComplete, "true");

    public Task SetEmailPortalDeathReadyAsync(bool ready) => _database.SetSettingAsync(VaultSettingsKeys.EmailPortalDeathReady, ready ? "true" : null);

    public async Task SaveEncryptedAccountAsync(AccountRecord record, string kind, PlainAccount plain, AccountEntry entry)
    {
        (entry.Username, entry.Password, entry.AccountNumber) = (plain.Username, plain.Password, plain.AccountNumber);
        // The plain values were copied onto the entry's in-memory fields just before this save.
        await _database.SaveAccountAsync(entry);
    }

    public Task UpdateEncryptedAccountAsync(int id, string kind, PlainAccount plain, AccountEntry entry)
    {
        // Sets the row id, then saves through the same path as a new account.
        entry.Id = id;
        return SaveEncryptedAccountAsync(new AccountRecord(), kind, plain, entry);
    }

    public Task<string?> ReadEncryptedTextAsync(string cipherText) => Task.FromResult(OpenText(cipherText));

    public Task WriteLogAsync(string message)
    {
        LogService.Write(message);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The write is not awaited, so a failure is never seen by this caller.
    /// </summary>
    public void UpdatePhoneRegion(string code) => _ = _database.SetSettingAsync(AppSettings.PhoneCountryCode, code);

    private string? SealText(string? plain)
        => string.IsNullOrEmpty(plain) ? "" : Convert.ToBase64String(_crypto.Seal(_session.DataKey, Encoding.UTF8.GetBytes(plain)));

    private string? OpenText(string? cipherText)
    {
        // A locked session or empty text returns null instead of throwing.
        if (string.IsNullOrEmpty(cipherText) || !_session.IsUnlocked)
            return null;
        try
        {
            return Encoding.UTF8.GetString(_crypto.Open(_session.DataKey, Convert.FromBase64String(cipherText)));
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException)
        {
            return null;
        }
    }
}

public static class VaultSettingsKeys
{
    public const string UnlockCodeVerifier = "Vault.UnlockCodeVerifier";
    public const string UnlockCodeSalt = "Vault.UnlockCodeSalt";
    public const string UnlockCodeWrappedDataKey = "Vault.UnlockCodeWrappedDataKey";
    public const string UnlockCodeHint = "Vault.UnlockCodeHint";
    public const string SetupDeferred = "Vault.SetupDeferred";
    public const string SetupComplete = "Vault.SetupComplete";
    public const string EmailPortalDeathReady = "Vault.EmailPortalDeathReady";
}
