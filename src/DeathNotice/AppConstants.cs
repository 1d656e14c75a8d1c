using System.Collections.ObjectModel;

namespace DeathNotice;

/// <summary>
/// GetLanguageCode falls back to "en" for a null, blank or one-letter name, and otherwise
/// lowercases the first two letters, so " Deutsch" gives "de".
/// </summary>
public static class AppConstants
{
    /// <summary>SecureStorage key of the notice shown after a reset.</summary>
    public const string ResetNoticeKey = "reset_notice";

    /// <summary>Two-letter code of a profile language name ("English" → "en").</summary>
    public static string GetLanguageCode(string profile)
        => string.IsNullOrWhiteSpace(profile) || profile.Trim().Length < 2 ? "en" : profile.Trim()[..2].ToLowerInvariant();
}

public static class GuideUserConstants
{
    /// <summary>Owner of the household's guide steps, seeded and added alike.</summary>
    public const int StepUserId = 0;
}

public static class Routes
{
    public const string StepEdit = "stepedit";
}

public static class PageRoutes
{
    public const string AddOrEdit = "addoredit";
}

public static class AppRoutes
{
    public const string Contacts = "contacts";
    public const string Categories = "categories";
}

public static class ObservableCollectionExtensions
{
    public static void ReplaceWith<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        // Clears first, so bindings see one reset and then one add per item; a lazy query over
        // this same collection yields nothing.
        collection.Clear();
        foreach (var item in items)
            collection.Add(item);
    }

    public static void RemoveIfPresent<T>(this ObservableCollection<T> collection, T item)
    {
        if (collection.Contains(item))
            collection.Remove(item);
    }
}
