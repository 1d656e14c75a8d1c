using SQLite;

namespace DeathNotice.Models;

[Table("Documents")]
public sealed class GuideDocument
{
    [AutoIncrement]
    [PrimaryKey]
    public int Id { get; set; }

    [MaxLength(200)]
    public string Title { get; set; }

    public string StoredFileName { get; set; }

    public string OriginalFileName { get; set; }

    public string FileType { get; set; }

    public string Notes { get; set; }

    public int SortOrder { get; set; }

    public DateTime AddedUtc { get; set; }

    [Ignore]
    public bool IsBuiltInHowTo { get; }
}
