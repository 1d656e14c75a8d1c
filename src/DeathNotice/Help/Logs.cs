using System.Text.Json;

namespace DeathNotice.Help;

public sealed class AccessLogModel
{
    public DateTimeOffset LoggedOnUtc { get; set; }
    public string ActionType { get; set; } = "";
    public string Details { get; set; } = "";
}

/// <summary>The gate's access log: one JSON line an event, newest last, under the app data folder.</summary>
public static class AccessLogService
{
    private static readonly SemaphoreSlim Gate = new(1, 1);

    public static string LogPath => Path.Combine(FileSystem.AppDataDirectory, "AccessLog.jsonl");

    public static async Task RecordAsync(AccessLogModel entry)
    {
        await Gate.WaitAsync();
        try { await File.AppendAllTextAsync(LogPath, JsonSerializer.Serialize(entry) + Environment.NewLine); }
        finally { Gate.Release(); }
    }

    public static IReadOnlyList<AccessLogModel> Read()
        => File.Exists(LogPath) ? File.ReadAllLines(LogPath).Select(l => JsonSerializer.Deserialize<AccessLogModel>(l)!).ToList() : [];
}

/// <summary>HelpLog.txt under the app data folder: what went wrong, for the user to send on.</summary>
public static class LogService
{
    private static readonly object Sync = new();

    public static string LogPath => Path.Combine(FileSystem.AppDataDirectory, "HelpLog.txt");

    public static void LogException(string where, Exception ex) => Write($"{where}: {ex}");

    public static void Write(string message)
    {
        lock (Sync) File.AppendAllText(LogPath, $"{DateTimeOffset.Now:o} {message}{Environment.NewLine}");
    }
}
