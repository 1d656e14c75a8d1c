using System.Text.Json;
using DeathNotice.Data;

namespace DeathNotice.Services;

/// <summary>
/// Keys of the database's settings rows, and the install's folder settings, loaded from settings.json
/// in the app data folder at startup (DEATHNOTICE_BACKUP_DIR and DEATHNOTICE_CLOUD_DIR win over it).
/// </summary>
public sealed class AppSettings
{
    public const string SeedStamp = "SeedStamp";
    public const string AppFullName = "AppFullName";
    public const string AppShortName = "AppShortName";
    public const string PhoneCountryCode = "PhoneCountryCode";
    public const string ChosenContactName = "ChosenContactName";
    public const string PreferredPhone = "PreferredPhone";
    public const string SeedVersion = "SeedVersion";
    public const string SeedSnapshotPath = "SeedSnapshotPath";
    public const string LearnedGuideDocumentsImported = "LearnedGuideDocumentsImported";

    /// <summary>Where the offline backup copy of the database is written.</summary>
    public string BackupFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), GuidePaths.BackupFolderName);

    /// <summary>The cloud-synced folder that keeps the encrypted cloud backup (iCloud Drive on a Mac).</summary>
    public string CloudFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
        "Library", "Mobile Documents", "com~apple~CloudDocs", "DeathNotice");

    public static AppSettings Load()
    {
        var path = Path.Combine(FileSystem.AppDataDirectory, "settings.json");
        var settings = File.Exists(path) ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path)) ?? new() : new();
        settings.BackupFolder = Environment.GetEnvironmentVariable("DEATHNOTICE_BACKUP_DIR") is { Length: > 0 } backup ? backup : settings.BackupFolder;
        settings.CloudFolder = Environment.GetEnvironmentVariable("DEATHNOTICE_CLOUD_DIR") is { Length: > 0 } cloud ? cloud : settings.CloudFolder;
        return settings;
    }
}
