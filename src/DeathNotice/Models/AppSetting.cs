/*
 * A key-value row of AppSettings; Key is the primary key, so each key has one row.
 */
using SQLite;

namespace DeathNotice.Models;

[Table("AppSettings")]
public sealed class AppSetting
{
    [PrimaryKey]
    public string Key { get; set; }

    public string Value { get; set; }
}
