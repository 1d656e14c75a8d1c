/*
 * Holds a text segment with an optional account id, and a regex for [[account:digits:label]]
 * tokens.
 */
using System.Text.RegularExpressions;

namespace DeathNotice.Services;

public readonly record struct AccountLinkSegment(string Text, int? AccountId);

public static class AccountLinkMarkup
{
    private static readonly Regex Token = new(@"\[\[account:(\d+):([^\]]+)\]\]", RegexOptions.Compiled);
}
