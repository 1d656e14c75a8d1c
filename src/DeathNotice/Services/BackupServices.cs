/*
 * Keeps two copies of the database: a plain copy in the backup folder, and one encrypted file per
 * install in the cloud folder, named by the install ID kept in SecureStorage. The cloud file has
 * two lines: a JSON header, then the base64 of the database sealed with the session's data key.
 * Uploading needs an unlocked session. Restoring needs either an unlocked session or the unlock
 * code, which unwraps the data key from the header's salt and wrapped key. A successful restore
 * replaces the database and unlocks the session with that key.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using DeathNotice.Data;

namespace DeathNotice.Services;

/// <summary>Keeps the offline backup: a copy of the live database in the backup folder.</summary>
public sealed class DataBackupService(AppDatabase database, AppSettings settings)
{
    public string BackupPath => Path.Combine(settings.BackupFolder, GuidePaths.DatabaseFileName);

    public async Task SyncRuntimeToStorageAsync()
    {
        // Creating the folder does nothing when it already exists, and it has to exist before the
        // first copy into it.
        Directory.CreateDirectory(settings.BackupFolder);
        await database.CopyToAsync(BackupPath);
    }
}

/// <summary>The install's ID (SecureStorage): it names this device's cloud backup.</summary>
public static class AppInstallIdService
{
    public const string KeyInstallId = "install_id";

    public static async Task<string> GetInstallIdAsync()
    {
        var id = await SecureStorage.Default.GetAsync(KeyInstallId);
        // A missing or blank ID is made and stored, so the first call on a fresh install creates
        // it and later calls return the same one; losing the stored ID means a new file name, and
        // the old backup is no longer found.
        if (string.IsNullOrWhiteSpace(id))
        {
            id = Guid.NewGuid().ToString("N");
            await SecureStorage.Default.SetAsync(KeyInstallId, id);
        }
        return id;
    }
}

public sealed class CloudBackupStatus
{
    public bool Succeeded { get; init; }
    public string Summary { get; init; } = "";
    public string? Details { get; init; }
}

public sealed record CloudBackupCheck(bool HasBackup, bool KeyMatches, string? LastBackupAppVersion, DateTime? UpdatedAtUtc);

public sealed record CloudRestoreResult(string MessageKey, DateTime? BackupUpdatedAtUtc);

/// <summary>
/// One encrypted backup of the database per install ID, in the cloud folder the settings name: a header line
/// (app version, time, a key check, the vault's salt and code-wrapped data key) and the database sealed with
/// the vault's data key, so the unlock code opens it on any install. No server.
/// </summary>
public sealed class CloudBackupService(AppDatabase database, SessionService session, VaultCryptoService crypto, AppSettings settings)
{
    private static readonly byte[] KeyCheckText = Encoding.UTF8.GetBytes("DEATHNOTICE");

    private sealed record Header(string AppVersion, DateTime UpdatedAtUtc, string KeyCheck, string? Salt, string? WrappedDataKey);

    private async Task<string> BackupPathAsync()
        => Path.Combine(settings.CloudFolder, await AppInstallIdService.GetInstallIdAsync() + ".backup");

    public async Task<bool> HasConfiguredBackupAsync() => File.Exists(await BackupPathAsync());

    /// <summary>
    /// A failed upload becomes an InvalidOperationException carrying the status summary, for
    /// example "the notice is locked".
    /// </summary>
    public async Task BackupAsync(Models.GuideSettings guideSettings)
    {
        var status = await UploadCurrentBackupAsync();
        if (!status.Succeeded) throw new InvalidOperationException(status.Summary);
    }

    public async Task<CloudBackupStatus> UploadCurrentBackupAsync()
    {
        // A locked session writes nothing and reports Succeeded false, because there is no data
        // key to seal with.
        if (!session.IsUnlocked) return new CloudBackupStatus { Summary = "the notice is locked" };
        // The database is copied to a temporary file and the bytes are read from that copy; the
        // finally deletes the copy whether sealing or writing succeeds or throws.
        var temp = Path.GetTempFileName();
        try
        {
            await database.CopyToAsync(temp);
            // KeyCheck is a fixed text sealed with the data key, so CheckAsync can test a key by
            // opening only these few bytes instead of the whole database; the salt and wrapped key
            // may be null, and then DataKeyOf gives null for this backup.
            var header = new Header(App.DisplayVersion, DateTime.UtcNow, Convert.ToBase64String(crypto.Seal(session.DataKey, KeyCheckText)),
                await database.GetSettingAsync(VaultSettingsKeys.UnlockCodeSalt), await database.GetSettingAsync(VaultSettingsKeys.UnlockCodeWrappedDataKey));
            var path = await BackupPathAsync();
            Directory.CreateDirectory(settings.CloudFolder);
            // The file is written whole: header JSON, a newline, then the sealed database in
            // base64, which is the layout RestoreLatestBackupAsync expects on lines one and two.
            await File.WriteAllTextAsync(path, JsonSerializer.Serialize(header) + "\n" + Convert.ToBase64String(crypto.Seal(session.DataKey, await File.ReadAllBytesAsync(temp))));
            return new CloudBackupStatus { Succeeded = true, Summary = "uploaded", Details = $"Saved {header.UpdatedAtUtc:yyyy-MM-dd HH:mm} UTC." };
        }
        finally
        {
            File.Delete(temp);
        }
    }

    public async Task<CloudBackupCheck> CheckAsync()
    {
        var path = await BackupPathAsync();
        if (!File.Exists(path)) return new CloudBackupCheck(false, false, null, null);
        var header = JsonSerializer.Deserialize<Header>(File.ReadLines(path).First())!;
        // While locked, SessionKey is null, so KeyMatches is false even for a backup made with
        // this install's key.
        return new CloudBackupCheck(true, Opens(header.KeyCheck, SessionKey) is not null, header.AppVersion, header.UpdatedAtUtc);
    }

    public async Task<CloudRestoreResult> RestoreAsync()
    {
        var status = await RestoreLatestBackupAsync();
        if (!status.Succeeded) throw new InvalidOperationException(status.Summary);
        // The header is read a second time, after the restore, only to return the backup's time.
        return new CloudRestoreResult("Message_CloudRestored", (await CheckAsync()).UpdatedAtUtc);
    }

    /// <summary>Restores with the session's data key, or with the data key that <paramref name="unlockCode"/> unwraps from the header.</summary>
    public async Task<CloudBackupStatus> RestoreLatestBackupAsync(string? unlockCode = null)
    {
        var path = await BackupPathAsync();
        if (!File.Exists(path)) return new CloudBackupStatus { Summary = "No cloud backup was found for this install." };
        var lines = await File.ReadAllLinesAsync(path);
        // Without a code the session's key is used; with a code the key is unwrapped from this
        // file's header; either path can give null, and then Opens gives null.
        var key = unlockCode is null ? SessionKey : DataKeyOf(JsonSerializer.Deserialize<Header>(lines[0])!, unlockCode);
        // A file with only the header line gives an empty text, which Opens turns into null.
        var data = Opens(lines.Length > 1 ? lines[1] : "", key);
        // This one message covers every null: a wrong code, a locked session with no code, a
        // missing second line, bad base64 or a failed decryption.
        if (data is null) return new CloudBackupStatus { Summary = "The cloud backup was made under a different unlock code." };
        var temp = Path.GetTempFileName();
        try
        {
            await File.WriteAllBytesAsync(temp, data);
            await database.ReplaceWithAsync(temp);
            // key is not null here, since Opens returns data only with a key; the session then
            // holds the key the restored database was sealed with.
            session.Unlock(key!);
            return new CloudBackupStatus { Succeeded = true, Summary = "restored" };
        }
        finally
        {
            File.Delete(temp);
        }
    }

    private byte[]? SessionKey => session.IsUnlocked ? session.DataKey : null;

    /// <summary>The backup's data key, unwrapped with the key the code derives from the backup's salt.</summary>
    private byte[]? DataKeyOf(Header header, string unlockCode)
        => header.Salt is null || header.WrappedDataKey is null ? null
            : Opens(header.WrappedDataKey, crypto.DeriveKey(unlockCode, Convert.FromBase64String(header.Salt)));

    /// <summary>
    /// Returns null for a missing key, an empty text, bad base64 or a failed decryption; any other
    /// exception still propagates.
    /// </summary>
    private byte[]? Opens(string sealedBase64, byte[]? key)
    {
        if (key is null || sealedBase64.Length == 0) return null;
        try { return crypto.Open(key, Convert.FromBase64String(sealedBase64)); }
        catch (Exception ex) when (ex is CryptographicException or FormatException) { return null; }
    }
}
