using SQLite;

namespace DeathNotice.Models;

[Table("Accounts")]
public sealed class AccountEntry
{
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    [MaxLength(200)]
    public string Title { get; set; }

    [MaxLength(80)]
    public string Category { get; set; }

    public string WebsiteUrl { get; set; }

    public string UsernameEncrypted { get; set; }

    public string PasswordEncrypted { get; set; }

    public string AccountNumberEncrypted { get; set; }

    public string Notes { get; set; }

    public int SortOrder { get; set; }
}
