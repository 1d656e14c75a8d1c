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

    /// <summary>
    /// Case-insensitive and digits only; a token with a sign, a space or another kind stays as
    /// plain text.
    /// </summary>
    private static readonly Regex Token = new(
        @"\[\[(account|contact):(\d+)\]\]",
        RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>Splits a body into its plain runs and its links, in order; a link keeps its token as Text.</summary>
    public static IReadOnlyList<StepLinkSegment> Parse(string body)
    {
        var segments = new List<StepLinkSegment>();
        var last = 0;
        // Matches come back left to right without overlapping, so each gap between them is plain
        // text.
        foreach (Match match in Token.Matches(body))
        {
            if (match.Index > last)
                segments.Add(new StepLinkSegment(body[last..match.Index], null, null));
            // Group 1 can only be account or contact, so anything other than account is a contact.
            var kind = string.Equals(match.Groups[1].Value, AccountKind, StringComparison.OrdinalIgnoreCase) ? StepLinkKind.Account : StepLinkKind.Contact;
            // Digits that overflow an int fail TryParse and give Id 0; for example,
            // [[account:99999999999]] becomes Id 0.
            segments.Add(new StepLinkSegment(match.Value, kind, int.TryParse(match.Groups[2].Value, out var id) ? id : 0));
            last = match.Index + match.Length;
        }
        // Adds the text after the last token. An empty body gives an empty list.
        if (last < body.Length)
            segments.Add(new StepLinkSegment(body[last..], null, null));
        return segments;
    }
}
