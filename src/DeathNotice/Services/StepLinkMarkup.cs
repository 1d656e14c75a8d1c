using System.Text.RegularExpressions;

namespace DeathNotice.Services;

/// <summary>
/// One run of plain text from a step body, either ordinary prose or a link back into the
/// notice. Kind and Id are both null for plain text; both are set together for a link.
/// </summary>
public readonly record struct StepLinkSegment(string Text, StepLinkKind? Kind, int? Id);

/// <summary>
/// Extracts [[account:ID]] and [[contact:ID]] link tokens embedded in built-in step bodies.
///
/// None of the token text ever reaches the screen: this is applied to the raw body
/// at display time only, and the underlying stored body is never modified, so the
/// "How to edit" file on the device is unaffected.
///
/// Deliberately pure (no database access, no MAUI dependencies) so the resolution
/// path for "two records share a name" and "link survives an id gap" is unit-testable
/// without standing up the database.
/// </summary>
public static class StepLinkMarkup
{
    public const string AccountKind = "account";
    public const string ContactKind = "contact";

    private static readonly Regex Token = new(
        @"\[\[(account|contact):(\d+)\]\]",
        RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
}
