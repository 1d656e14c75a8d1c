/*
 * A row of the Documents table for one stored document. It holds the file names and type, notes,
 * sort position, an important flag and a Markdown body with its word count.
 */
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

    public int CategoryId { get; set; }

    public int ItemId { get; set; }

    public string DisplayTitle { get; set; }

    public string FilePath { get; set; }

    public string FileExtension { get; set; }

    public string SourceType { get; set; }

    public bool IsImportant { get; set; }

    /// <summary>
    /// A newly constructed document starts active; a row read back from the table takes its stored
    /// value.
    /// </summary>
    public bool Active { get; set; } = true;

    public string UpdatedAt { get; set; }

    public string BodyMarkdown { get; set; } = "";

    public int WordCount { get; set; }

    /// <summary>
    /// Marked Ignore with only a getter, so sqlite-net keeps no column for it.
    /// </summary>
    [Ignore]
    public bool IsBuiltInHowTo { get; }
}
