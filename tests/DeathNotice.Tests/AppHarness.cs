using DeathNotice.Data;
using DeathNotice.ViewModels;
using Microsoft.Maui.Hosting;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeathNotice.Tests;

/// <summary>Starts the app as the program does, on a data folder of its own.</summary>
public sealed class AppHarness : IDisposable
{
    public const string Code = "4711";

    public AppHarness(string? dataDir = null)
    {
        DataDir = dataDir ?? Directory.CreateTempSubdirectory("deathnotice-").FullName;
        // Every folder the app reads from these variables lands inside this test's own directory.
        // The variables are process-wide, which is why the assembly turns test parallelism off.
        Environment.SetEnvironmentVariable("DEATHNOTICE_DATA_DIR", DataDir);
        Environment.SetEnvironmentVariable("DEATHNOTICE_BACKUP_DIR", Path.Combine(DataDir, "backup"));
        Environment.SetEnvironmentVariable("DEATHNOTICE_CLOUD_DIR", Path.Combine(DataDir, "cloud"));
        // A dialog left waiting by an earlier test is dismissed so that it cannot block this one.
        DialogRequest.Pending?.Answer(null);
        App = MauiProgram.CreateMauiApp();
        Application = App.Start();
        Database.InitializeAsync().GetAwaiter().GetResult();
    }

    public string DataDir { get; }
    public MauiApp App { get; }
    public Application Application { get; }
    public Shell Shell => Shell.Current!;
    public AppDatabase Database => Get<AppDatabase>();

    public T Get<T>() where T : notnull => App.Services.GetRequiredService<T>();

    /// <summary>Creates the first unlock code through the gate, as a user does.</summary>
    public async Task CreateVaultAsync(string code = Code)
    {
        var gate = Get<GateViewModel>();
        gate.UnlockCode = code;
        gate.ConfirmCode = code;
        await gate.CreateCommand.ExecuteAsync(null);
    }

    /// <summary>The dialog a command is waiting on.</summary>
    public static DialogRequest Dialog() => DialogRequest.Wait(TimeSpan.FromSeconds(10)) ?? throw new TimeoutException("No dialog was shown.");

    /// <summary>Runs a command, answering each dialog it shows in turn; returns the dialogs.</summary>
    public static async Task<List<DialogRequest>> Answering(Func<Task> run, params string?[] answers)
    {
        var task = run();
        var shown = new List<DialogRequest>();
        foreach (var answer in answers)
        {
            var dialog = Dialog();
            shown.Add(dialog);
            // Confirm dialogs are accepted only for the answer "yes". Any other answer declines.
            if (dialog.Kind == DialogKind.Confirm) dialog.Confirm(answer == "yes");
            else dialog.Answer(answer);
            // Gives the command time to reach its next dialog before Dialog() is called again.
            await Task.Delay(20);
        }
        await task;
        return shown;
    }

    /// <summary>Waits until a fire-and-forget load has brought the condition about.</summary>
    public static async Task Until(Func<bool> condition)
    {
        // Polls up to 200 times, 25 ms apart, which is about five seconds. The final assert
        // reports a condition that never became true.
        for (var i = 0; i < 200 && !condition(); i++) await Task.Delay(25);
        Assert.True(condition());
    }

    public void Dispose()
    {
        DialogRequest.Pending?.Answer(null);
    }
}
