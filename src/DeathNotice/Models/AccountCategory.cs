/*
 * A row of the AccountCategories table; sqlite-net assigns Id on insert, and Name is declared with
 * a maximum length of 80.
 */
using SQLite;

namespace DeathNotice.Models;

[Table("AccountCategories")]
public sealed class AccountCategory
{
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    [MaxLength(80)]
    public string Name { get; set; }

    public int SortOrder { get; set; }

    public bool IsDefault { get; set; }
}
