/*
 * A row of the GuideSteps table for one step of a guide. It holds a title, a body, an optional
 * warning, a completed flag, a sort position and a language.
 */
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

    public int ItemId { get; set; }

    public int UserId { get; set; }

    public string Warning { get; set; }

    /// <summary>
    /// A new step starts active; a loaded row takes its stored value.
    /// </summary>
    public bool Active { get; set; } = true;

    public string UpdatedAt { get; set; }

    public string Slug { get; set; }

    public string Language { get; set; }
}
