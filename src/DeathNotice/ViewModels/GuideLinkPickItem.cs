/*
 * Holds an item's id, title and optional related account id.
 */
namespace DeathNotice.ViewModels;

public sealed class GuideLinkPickItem
{
    public int Id { get; init; }
    public string Title { get; init; } = "";
    public int? RelatedAccountId { get; init; }
}
