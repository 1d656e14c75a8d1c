using System.Security.Cryptography;
using System.Text.Json;

#pragma warning disable CA1863
namespace DeathNotice.Services;

/// <summary>
/// Holds the unlocked encryption key for the current run and enforces the automatic lock rules.
/// The key lives only in memory; closing the app destroys it.
/// </summary>
public sealed class SessionService
{
    private byte[]? _dataKey;

    public bool IsUnlocked => _dataKey is not null;

    /// <summary>
    /// True while editing is blocked for the current run. Not persisted: if the
    /// app restarts, this returns to false.
    /// </summary>
    public bool EditingLocked { get; set; }

    public byte[] DataKey
    {
        get => _dataKey ?? throw new InvalidOperationException("The notice is locked.");
    }

    public void Unlock(byte[] dataKey)
    {
        _dataKey = dataKey;
    }

    public void Lock()
    {
        _dataKey = null;
    }
}
