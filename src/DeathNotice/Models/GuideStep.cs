using SQLite;

namespace DeathNotice.Models;

[Table("GuideSteps")]
public sealed class GuideStep
{
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public int SortOrder { get; set; }

    [MaxLength(200)]
    public string Title { get; set; }

    public string Body { get; set; }

    public bool IsCompleted { get; set; }
}
