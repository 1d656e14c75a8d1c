using DeathNotice.Data;
using DeathNotice.Help;
using DeathNotice.Models;

namespace DeathNotice.Services;

/// <summary>SQLite-backed person lookup over the household's contacts.</summary>
public sealed class ContactsRepository(AppDatabase database)
{
    /// <summary>
    /// Loads every contact on each call and returns the first whose name matches; returns null when
    /// none does.
    /// </summary>
    public async Task<PersonContact?> FindAsync(string name)
        => (await database.GetContactsAsync()).FirstOrDefault(c => PersonNameSearch.NameMatches(c.Name, name));
}

/// <summary>Resolves people by name once the repository is attached at startup.</summary>
public static class PersonContactResolver
{
    /// <summary>
    /// Stays null until AttachRepository runs at startup, so callers must handle a null repository.
    /// </summary>
    public static ContactsRepository? Repository { get; private set; }

    public static void AttachRepository(ContactsRepository repository) => Repository = repository;
}

/// <summary>Brings the packaged household-guide seed into the database in the background.</summary>
public sealed class DataFilesWatcherService(AppDatabase database)
{
    public Task SeedAsync() => database.InitializeAsync();
}

public static class BackupLocationHelper
{
    public static string GetBackupPathStatus(AppSettings settings)
        => Directory.Exists(settings.BackupFolder) ? $"Backup folder: {settings.BackupFolder}" : $"Backup folder not created yet: {settings.BackupFolder}";

    /// <summary>True when the app data folder, where the database lives, can be written.</summary>
    public static bool IsDeviceDatabaseAccessible()
    {
        try
        {
            // Writing and then deleting an empty file tests real write access rather than only
            // whether the folder exists.
            var probe = Path.Combine(FileSystem.AppDataDirectory, ".probe");
            File.WriteAllText(probe, "");
            File.Delete(probe);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only IO and access errors count as not writable; any other exception propagates to
            // the caller.
            return false;
        }
    }

    public static string GetDiagnosticMessage() => $"The database should be at {GuidePaths.DatabasePath}; that folder cannot be written.";
}

public static class ErrorHandler
{
    /// <summary>Shows the error on the current page, or writes it to HelpLog.txt when no page is up yet.</summary>
    public static Task DisplayError(string title, string message)
    {
        // Uses the first window's page. With no window or page, the message goes to the log and
        // the returned task is already complete.
        var page = Application.Current?.Windows.FirstOrDefault()?.Page;
        if (page is not null) return page.DisplayAlertAsync(title, message, "OK");
        LogService.Write($"{title}: {message}");
        return Task.CompletedTask;
    }
}
