/*
 * A row of the Accounts table for one account, plus PlainAccount, which bundles the three plain
 * secret fields. Only the Encrypted columns hold the username, password and account number in the
 * table. The plain properties are marked Ignore, so they live only on the object, and
 * ToPlainAccount copies them into a PlainAccount.
 */
using SQLite;

namespace DeathNotice.Models;

[Table("Accounts")]
public sealed class AccountEntry
{
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    [MaxLength(200)]
    public string Title { get; set; } = "";

    [MaxLength(80)]
    public string Category { get; set; } = "";

    public string WebsiteUrl { get; set; } = "";

    public string UsernameEncrypted { get; set; }

    public string PasswordEncrypted { get; set; }

    public string AccountNumberEncrypted { get; set; }

    public string Notes { get; set; } = "";

    public int SortOrder { get; set; }

    public int CategoryId { get; set; }

    public string IconPath { get; set; }

    public string UpdatedAt { get; set; }

    /// <summary>
    /// Marked Ignore, so sqlite-net writes no column for the plain username.
    /// </summary>
    [Ignore]
    public string Username { get; set; } = "";

    [Ignore]
    public string Password { get; set; } = "";

    [Ignore]
    public string AccountNumber { get; set; } = "";

    public PlainAccount ToPlainAccount() => new(Username, Password, AccountNumber);
}

/// <summary>The secret part of an account, as the vault encrypts it.</summary>
public sealed record PlainAccount(string? Username, string? Password, string? AccountNumber);

public sealed class AccountRecord
{
    public string AccountId { get; init; } = "";
}
