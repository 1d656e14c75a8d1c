using System.Globalization;
using DeathNotice.Data;
using DeathNotice.Help;
using DeathNotice.Models;
using DeathNotice.Resources.Strings;

namespace DeathNotice.Services;

/// <summary>Where documents a user adds are kept, and how one is opened.</summary>
public sealed class DocumentStorageService
{
    public static string DocumentsFolder => Path.Combine(FileSystem.AppDataDirectory, "Documents");

    /// <summary>Copies a file into the app's documents folder; returns the stored path.</summary>
    public async Task<string> ImportAsync(string sourcePath)
    {
        Directory.CreateDirectory(DocumentsFolder);
        // Each import gets a new GUID name plus the source extension, so "scan.pdf" becomes 32 hex
        // digits and ".pdf". The original name is not kept, and repeated imports never collide.
        var target = Path.Combine(DocumentsFolder, $"{Guid.NewGuid():N}{Path.GetExtension(sourcePath)}");
        // Both streams are disposed before the path is returned.
        await using (var source = File.OpenRead(sourcePath))
        await using (var destination = File.Create(target))
            await source.CopyToAsync(destination);
        return target;
    }

    public async Task OpenAsync(GuideDocument document)
    {
        // An empty path and a missing file both raise FileNotFoundException.
        if (string.IsNullOrWhiteSpace(document.FilePath) || !File.Exists(document.FilePath))
            throw new FileNotFoundException("The document's file is missing.", document.FilePath);
        await Launcher.Default.OpenAsync(new Uri(Path.GetFullPath(document.FilePath)));
    }

    /// <summary>Deletes the file only when it sits inside the app's documents folder.</summary>
    public void DeleteIfManaged(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath)) return;
        var full = Path.GetFullPath(filePath);
        // The appended separator keeps a sibling folder such as "DocumentsOld" from passing the
        // prefix test; the folder itself never matches. Other paths and absent files are left
        // alone.
        if (full.StartsWith(Path.GetFullPath(DocumentsFolder) + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(full))
            File.Delete(full);
    }
}

/// <summary>The app's display name: the packaged brand's short name, else the build's own.</summary>
public static class AppBrand
{
    public const string DefaultDisplayName = "Death Notice";
    private static string _current = DefaultDisplayName;

    /// <summary>
    /// Stores and returns the trimmed name; null or blank gives the default.
    /// </summary>
    public static string ResolveDisplayName(string? name)
        => _current = string.IsNullOrWhiteSpace(name) ? DefaultDisplayName : name.Trim();

    /// <summary>
    /// Uses the name last resolved, or the default before any.
    /// </summary>
    public static void ApplyWindowTitle() => DesktopShell.SetDisplayName(_current);
}

public enum StepLinkKind { Account, Contact }

/// <summary>
/// Contact kind with no contact id falls back to the account token. For account 12 the result is
/// "[[", AccountKind, ":12]]".
/// </summary>
public static class AccountLinkSnippets
{
    /// <summary>The StepLinkMarkup token for the account, or for the contact when one is given.</summary>
    public static string ToSnippet(AccountEntry account, StepLinkKind kind, int? contactId)
        => kind == StepLinkKind.Contact && contactId is int id
            ? $"[[{StepLinkMarkup.ContactKind}:{id}]]"
            : $"[[{StepLinkMarkup.AccountKind}:{account.Id}]]";
}

/// <summary>
/// A null key never matches.
/// </summary>
public static class FlowSupport
{
    /// <summary>The first item whose key equals the value, ignoring case and outer spaces; null when none or no value.</summary>
    public static T? TryFindMatch<T>(IEnumerable<T> items, Func<T, string> key, string? value) where T : class
        => string.IsNullOrWhiteSpace(value) ? null
            : items.FirstOrDefault(i => string.Equals(key(i)?.Trim(), value.Trim(), StringComparison.OrdinalIgnoreCase));
}

public static class GuideLinkSuggestions
{
    public const string SuggestionCountKey = "GuideLinkSuggestionCount";

    /// <summary>Counts guide steps that name an account by its title but carry no link to it yet, for the Steps badge.</summary>
    public static async Task RunBadgeCheckAsync(AppDatabase database)
    {
        var accounts = await database.GetAccountsAsync();
        var steps = await database.GetUserGuideStepsAsync(GuideUserConstants.StepUserId);
        // Counts steps, not pairs: a step naming two unlinked accounts adds one. The title test is
        // a substring match, so "Bank" also matches "Bankruptcy". Null bodies count as empty.
        var count = steps.Count(s => accounts.Any(a => !string.IsNullOrWhiteSpace(a.Title)
            && (s.Body ?? "").Contains(a.Title, StringComparison.OrdinalIgnoreCase)
            && !(s.Body ?? "").Contains($"[[{StepLinkMarkup.AccountKind}:{a.Id}]]", StringComparison.OrdinalIgnoreCase)));
        // Written with the invariant culture so it reads back the same under any language.
        await database.SetSettingAsync(SuggestionCountKey, count.ToString(CultureInfo.InvariantCulture));
    }
}

/// <summary>Strings and culture for the pages, over AppResources.</summary>
public sealed class LocalizationResourceManager
{
    public static LocalizationResourceManager Instance { get; } = new();

    public CultureInfo CurrentCulture { get; private set; } = CultureInfo.CurrentUICulture;

    /// <summary>
    /// A missing string yields the key itself.
    /// </summary>
    public string this[string key] => AppResources.ResourceManager.GetString(key, CurrentCulture) ?? key;

    public string GetPhoneRegionName(string code)
        => PhoneRegions.All.FirstOrDefault(r => r.Code == code)?.Name ?? code;

    public void Apply(string language, bool forceRestartPage)
    {
        // A blank language returns to the device UI culture; AppResources then follows the same
        // culture.
        CurrentCulture = string.IsNullOrWhiteSpace(language) ? CultureInfo.CurrentUICulture : new CultureInfo(language);
        AppResources.Culture = CurrentCulture;
    }
}

/// <summary>Whether the reminder notifications are on; the device schedules them.</summary>
public sealed class NotificationScheduler
{
    public bool Enabled { get; private set; }

    public void Schedule(bool enabled) => Enabled = enabled;
}

/// <summary>Website icons for accounts, fetched once into the app data folder.</summary>
public static class AccountIconService
{
    /// <summary>
    /// One shared client; a request over ten seconds ends in TaskCanceledException, caught below.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    public static string BuildCachedIconPath(string websiteUrl)
    {
        var host = Uri.TryCreate(Utilities.WebsiteNormalizer.NormalizeForOpening(websiteUrl)?.Url, UriKind.Absolute, out var uri) ? uri.Host : "";
        return host.Length == 0 ? "" : Path.Combine(FileSystem.AppDataDirectory, "Icons", host + ".ico");
    }

    /// <summary>Fetches the site's favicon unless it is cached; no network means nothing is cached, and no error.</summary>
    public static async Task TryCacheIconAsync(string websiteUrl, CancellationToken cancellationToken)
    {
        var path = BuildCachedIconPath(websiteUrl);
        // A cached icon is never fetched again.
        if (path.Length == 0 || File.Exists(path)) return;
        try
        {
            var host = Path.GetFileNameWithoutExtension(path);
            var bytes = await Http.GetByteArrayAsync($"https://{host}/favicon.ico", cancellationToken);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // The write ignores the token, so cancelling after the download still stores the file.
            await File.WriteAllBytesAsync(path, bytes);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException)
        {
            // Only HTTP, timeout or cancellation, and IO errors are logged and swallowed; others
            // propagate.
            LogService.Write($"Icon for {websiteUrl} not cached: {ex.Message}");
        }
    }
}
