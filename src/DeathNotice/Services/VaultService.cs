using System.Security.Cryptography;
using System.Text.Json;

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

        var wrappedDataKey = _crypto.Seal(derived, _session.DataKey);
        var verifier = _crypto.Seal(derived, new byte[] { 0x56, 0x41, 0x55, 0x4C, 0x54 });

        await _database.SetSettingAsync(VaultSettingsKeys.UnlockCodeSalt, Convert.ToBase64String(salt));
        await _database.SetSettingAsync(VaultSettingsKeys.UnlockCodeWrappedDataKey, Convert.ToBase64String(wrappedDataKey));
        await _database.SetSettingAsync(VaultSettingsKeys.UnlockCodeVerifier, Convert.ToBase64String(verifier));
        await _database.SetSettingAsync(VaultSettingsKeys.UnlockCodeHint, hint?.Trim() ?? "");
    }

    public async Task ChangeUnlockCodeAsync(string unlockCode, string? hint)
    {
        var salt = _crypto.CreateSalt();
        var derived = _crypto.DeriveKey(unlockCode, salt);

        var wrappedDataKey = _crypto.Seal(derived, _session.DataKey);
        var verifier = _crypto.Seal(derived, new byte[] { 0x56, 0x41, 0x55, 0x4C, 0x54 });

        await _database.SetSettingAsync(VaultSettingsKeys.UnlockCodeSalt, Convert.ToBase64String(salt));
        await _database.SetSettingAsync(VaultSettingsKeys.UnlockCodeWrappedDataKey, Convert.ToBase64String(wrappedDataKey));
        await _database.SetSettingAsync(VaultSettingsKeys.UnlockCodeVerifier, Convert.ToBase64String(verifier));
        await _database.SetSettingAsync(VaultSettingsKeys.UnlockCodeHint, hint?.Trim() ?? "");
    }
}
