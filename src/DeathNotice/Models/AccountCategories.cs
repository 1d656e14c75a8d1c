/*
 * Names for the account categories, plus the seven defaults in a fixed order that ends with Other.
 */
namespace DeathNotice.Models;

public static class AccountCategories
{
    public const string Bills = "Bills";
    public const string Banking = "Banking";
    public const string Insurance = "Insurance";
    public const string EmailAndDigital = "Email & digital";
    public const string Government = "Government";
    public const string Legal = "Legal";
    public const string Other = "Other";

    /// <summary>
    /// Defaults returns this one array instance on every call, and its order follows the list here.
    /// </summary>
    private static readonly IReadOnlyList<string> _defaults = new[]
    {
        Bills,
        Banking,
        Insurance,
        EmailAndDigital,
        Government,
        Legal,
        Other
    };

    public static IReadOnlyList<string> Defaults
    {
        get => _defaults;
    }
}
