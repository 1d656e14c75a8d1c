/*
 * Fixed phone regions to choose a number format from. Each record pairs a code with a display name
 * and a sample number, and All lists seven of them, with the United States first.
 */
using System.Collections.Generic;

namespace DeathNotice.Models;

public sealed record PhoneRegion(string Code, string Name, string Placeholder);

public static class PhoneRegions
{
    public const string UnitedStates = "US";
    public const string Canada = "CA";
    public const string UnitedKingdom = "GB";
    public const string Ireland = "IE";
    public const string Australia = "AU";
    public const string Mexico = "MX";
    public const string International = "INTL";

    /// <summary>
    /// Same code as UnitedStates.
    /// </summary>
    public const string DefaultCode = "US";

    public static readonly PhoneRegion UnitedStatesRegion = new(UnitedStates, "United States", "(555) 123-4567");

    /// <summary>
    /// Callers get the regions in this order; the International entry carries an E.164 sample.
    /// </summary>
    public static readonly IReadOnlyList<PhoneRegion> All =
    [
        UnitedStatesRegion,
        new(Canada, "Canada", "(555) 123-4567"),
        new(UnitedKingdom, "United Kingdom", "07123 456789"),
        new(Ireland, "Ireland", "(021) 555-7890"),
        new(Australia, "Australia", "(02) 5555 0198"),
        new(Mexico, "Mexico", "55 1234 5678"),
        new(International, "International (E.164)", "+441234567890"),
    ];
}
