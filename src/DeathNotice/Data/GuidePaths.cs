namespace DeathNotice.Data;

/// <summary>
/// Where guide files (the SQLite db and the document tree) live. The visible "Guide Files" folder
/// and the Windows backup folder are what make the guide updatable by copying files in, with no
/// store update needed.
/// </summary>
public static class GuidePaths
{
    public const string DatabaseFileName = "household-guide.db3";
    public const string StampFileName = "stamp.txt";
    public const string ManifestFileName = "files.txt";
    public const string GuideFilesFolderName = "GuideFiles";
    public const string BackupFolderName = "HouseholdGuideBackup";
    public const string PackagedSeedFolder = "Seed";
    public const string ImportedStampFileName = "imported-seed-stamp.txt";
    public const string HowToGuidePackageFileName = "HowToUseHouseholdGuide.pdf";

    /// <summary>Title used when the How-to guide is shown in this device language.</summary>
    public static string HowToGuideTitle => $"How to use this Household Guide ({AppLanguageCatalog.NativeSeedTitle})";

    /// <summary>The primary database file. This does not depend on the new magic stamp or guide
    /// update discovery code, so snapshot seed import can run before any new files are available.</summary>
    public static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, DatabaseFileName);

    /// <summary>The browsable root for PDFs and other documents.</summary>
    public static string GuideFilesFolder =>
        Path.Combine(FileSystem.AppDataDirectory, GuideFilesFolderName);

    /// <summary>Documents folder on Windows, where the backup copy is written. Empty elsewhere.</summary>
    public static string WindowsBackupFolder =>
        OperatingSystem.IsWindows()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), BackupFolderName)
            : string.Empty;

    /// <summary>
    /// The stamp lives inside GuideFilesFolder, so ClearGuideFiles deletes it along with the guide
    /// documents.
    /// </summary>
    public static string ImportedStampPath => Path.Combine(GuideFilesFolder, ImportedStampFileName);

    public static void ClearGuideFiles()
    {
        // A missing folder counts as already clear. The root folder itself is never deleted, only
        // its contents.
        if (!Directory.Exists(GuideFilesFolder))
        {
            return;
        }

        // Every file goes first, so the folder pass below meets only empty directories.
        foreach (var file in Directory.EnumerateFiles(GuideFilesFolder, "*", SearchOption.AllDirectories))
        {
            File.Delete(file);
        }
        // A child path is always longer than its parent, so longest-first deletes "a/b/c" before
        // "a/b". Directory.Delete without recursion would throw on a non-empty folder.
        foreach (var folder in Directory.EnumerateDirectories(GuideFilesFolder, "*", SearchOption.AllDirectories).OrderByDescending(path => path.Length))
        {
            Directory.Delete(folder);
        }
    }
}
