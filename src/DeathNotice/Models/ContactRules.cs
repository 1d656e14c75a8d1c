using System.Text.RegularExpressions;

namespace DeathNotice.Models;

/// <summary>Phone metadata by region, over PhoneRegions.</summary>
public static class CountryCatalog
{
    /// <summary>The known region of a stored code, else the default region.</summary>
    public static string Normalize(string? storedCode)
        => PhoneRegions.All.FirstOrDefault(r => string.Equals(r.Code, storedCode?.Trim(), StringComparison.OrdinalIgnoreCase))?.Code ?? PhoneRegions.DefaultCode;

    public static string FlagLabel(string code) => $"Phone ({Region(code).Name})";

    public static string Placeholder(string code) => Region(code).Placeholder;

    /// <summary>
    /// Normalize maps unknown codes to the default, so First finds a region only as long as the
    /// default code is in PhoneRegions.All.
    /// </summary>
    private static PhoneRegion Region(string code) => PhoneRegions.All.First(r => r.Code == Normalize(code));
}

/// <summary>
/// "+1 (555) 123-4567" has 11 digits and passes. A + is allowed only as the first character.
/// </summary>
public static class PhoneValidation
{
    /// <summary>7 to 15 digits, with only spaces, dashes, dots, brackets and a leading + besides.</summary>
    public static bool IsValid(string phone)
        => Regex.IsMatch(phone, @"^\+?[\d\s\-().]+$") && phone.Count(char.IsDigit) is >= 7 and <= 15;
}

public static class EmailValidation
{
    /// <summary>
    /// A dot is required after the @, so "a@b" fails. Null is treated as "".
    /// </summary>
    public static bool IsValid(string email)
        => Regex.IsMatch(email ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
}
