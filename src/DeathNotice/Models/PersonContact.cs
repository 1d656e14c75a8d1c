/*
 * A row of the Contacts table for one person: name, relationship, phone, email, notes, country
 * code and sort position. sqlite-net assigns Id on insert.
 */
using SQLite;

namespace DeathNotice.Models;

[Table("Contacts")]
public sealed class PersonContact
{
    [AutoIncrement]
    [PrimaryKey]
    public int Id { get; set; }

    [MaxLength(200)]
    public string Name { get; set; }

    [MaxLength(120)]
    public string Relationship { get; set; }

    public string Phone { get; set; }

    public string Email { get; set; }

    public string Notes { get; set; }

    public int SortOrder { get; set; }

    public string CountryCode { get; set; }
}
