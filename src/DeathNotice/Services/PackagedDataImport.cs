using System.Text.Json;
using DeathNotice.Data;
using SQLite;

#pragma warning disable CA1863
namespace DeathNotice.Services;

public static partial class PackagedDataImport
{
    /// <summary>
    /// Grabs the seed database and manifest from the recovery package, renames the db after the
    /// app's database file name, and drops both into Resources/Raw so a fresh build bundles the real data.
    /// </summary>
    public static void PackSeedIntoProject(string mauiProjectDirectory, string backupFolder)
    {
        var output = Path.Combine(mauiProjectDirectory, "Resources", "Raw");
        // Creates the Raw folder if it is missing and does nothing if it already exists.
        Directory.CreateDirectory(output);

        var databases = Directory.GetFiles(backupFolder, "*.db");
        if (databases.Length == 0)
            throw new InvalidOperationException("The recovery package contains no database file.");

        // When several .db files are present, the one written most recently is used.
        var source = databases.OrderByDescending(File.GetLastWriteTimeUtc).First();
        // Named after the app's database file so the bundled copy takes the name the app looks
        // for.
        var target = Path.Combine(output, GuidePaths.DatabaseFileName + ".db");
        File.Copy(source, target, overwrite: true);

        // Only the first .json found is copied, subfolders included; a package without one is
        // accepted.
        var json = Directory.GetFiles(backupFolder, "*.json", SearchOption.AllDirectories).FirstOrDefault();
        if (json is not null)
            File.Copy(json, Path.Combine(output, GuidePaths.DatabaseFileName + ".json"), overwrite: true);
    }

    /// <summary>
    /// Deletes the live database and its sidecars so the bundled seed file is what sits on disk.
    /// Errors swallowed because the file may be locked or the seed may still be applying this launch.
    /// </summary>
    public static void DeleteLiveDatabaseFiles()
    {
        try
        {
            var databasePath = GuidePaths.DatabasePath;
            if (File.Exists(databasePath))
                File.Delete(databasePath);

            // Runs even when the main file was absent, so sidecars left from an earlier run are
            // still removed.
            DeleteSidecarFiles(databasePath);
        }
        catch
        {
            // Nothing to remove, or the file is locked; the caller reports the state to the user.
        }
    }

    /// <summary>
    /// Removes the WAL and journal files SQLite writes beside the main database; without this a
    /// subsequent open replays the old journal over the fresh file.
    /// </summary>
    private static void DeleteSidecarFiles(string databasePath)
    {
        // Each file is tried on its own, so one locked sidecar does not stop the others from being
        // removed.
        TryDelete(databasePath + "-wal");
        TryDelete(databasePath + "-shm");
        TryDelete(databasePath + "-journal");
    }
}

public static partial class PackagedDataImport
{
    /// <summary>
    /// A missing file is skipped, and any failure is swallowed so the caller continues.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch
        {
            // Locked or already gone; the next launch tries again.
        }
    }
}
