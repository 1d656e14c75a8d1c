using System.Text.Json;
using DeathNotice.Models;

namespace DeathNotice.Helpers;

public static class AppConfig
{
    public static string AppVersion => App.DisplayVersion;
}

public static class Constants
{
    /// <summary>Preferences key of the profile language name.</summary>
    public const string LanguageKey = "profile_language";
}

/// <summary>What a guide step has earned on the onboarding path.</summary>
public sealed class GuideStepDetails
{
    public string? UnlockStatus { get; set; }
}

public static class GuideStepDetailsHelper
{
    public static Dictionary<string, GuideStepDetails>? ReadMap(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        var map = JsonSerializer.Deserialize<Dictionary<string, GuideStepDetails>>(json);
        return map is null ? null : new Dictionary<string, GuideStepDetails>(map, StringComparer.OrdinalIgnoreCase);
    }
}

/// <summary>The categories whose listings make up a household profile (the ones the home page opens).</summary>
public static class FavouriteCategoryRules
{
    public static IReadOnlyList<string> AccountCategories { get; } = ["Online Banking"];
    public static IReadOnlyList<string> DocumentCategories { get; } = ["Wills"];
    public static IReadOnlyList<string> ContactCategories { get; } = ["Banks"];
}

public static class PhoneFormatter
{
    /// <summary>A dialable number: digits with a leading + kept; null when there are no digits.</summary>
    public static string? Normalize(string? phone, string regionCode)
    {
        var digits = new string((phone ?? "").Where(char.IsDigit).ToArray());
        if (digits.Length == 0) return null;
        return (phone!.TrimStart().StartsWith('+') || CountryCatalog.Normalize(regionCode) == PhoneRegions.International ? "+" : "") + digits;
    }
}
