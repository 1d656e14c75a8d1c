using System.Security.Cryptography;
using System.Text.Json;
using DeathNotice.Models;

#pragma warning disable CA1863
namespace DeathNotice.Services;

/// <summary>
/// Holds the unlocked encryption key for the current run and enforces the automatic lock rules.
/// The key lives only in memory; closing the app destroys it.
/// </summary>
public sealed class SessionService
{
    /// <summary>
    /// Null means locked; every permission below follows from whether this is set.
    /// </summary>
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

    /// <summary>The one edit permission: the unlocked owner may edit unless editing is locked.</summary>
    public bool CanEdit => IsUnlocked && !EditingLocked;

    public AccessState State => CanEdit ? AccessState.Edit : AccessState.View;

    public bool IsAdmin => CanEdit;

    /// <summary>
    /// Viewer while editing is locked, Master otherwise; null while the notice is locked.
    /// </summary>
    public SessionUser? User => IsUnlocked ? new SessionUser(CanEdit ? LogInLevel.Master : LogInLevel.Viewer, "Back") : null;

    public SessionKickout Kickout { get; } = new();

    public Task<bool> HasEditAccessAsync() => Task.FromResult(CanEdit);

    /// <summary>Once unlocked nothing more is asked; a locked notice or locked editing refuses.</summary>
    public Task<bool> RequestEditAccessAsync(SensitiveActionScope scope) => Task.FromResult(CanEdit);

    /// <summary>
    /// Only sets the in-memory flag; nothing is written, so a restart clears it.
    /// </summary>
    public void SaveEditingLocked(bool locked) => EditingLocked = locked;

    /// <summary>Begins the owner's session; the verified code has already put the data key in it.</summary>
    public void StartSession()
    {
        // Checks only that Unlock has already stored a key; it unlocks nothing itself.
        if (!IsUnlocked)
            throw new InvalidOperationException("The notice is locked.");
    }

    public void StopSession() => Lock();

    public Task ClearAsync()
    {
        Lock();
        // Also reset, so the next unlock starts with editing allowed.
        EditingLocked = false;
        return Task.CompletedTask;
    }
}

public sealed record SessionUser(LogInLevel Level, string? BackButtonText);

/// <summary>When the vault last changed in this session.</summary>
public sealed class SessionKickout
{
    /// <summary>
    /// Set when the object is created, so before any change it reads as the session's start time.
    /// </summary>
    public DateTimeOffset LastModified { get; private set; } = DateTimeOffset.UtcNow;

    public void MarkVaultModified() => LastModified = DateTimeOffset.UtcNow;
}
