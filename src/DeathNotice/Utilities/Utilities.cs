/*
 * Turns typed website text into an address that can be opened, and runs work on the main thread
 * while handing back its task.
 */
namespace DeathNotice.Utilities;

public sealed record WebsiteAddress(string Url);

public static class WebsiteNormalizer
{
    /// <summary>An http(s) address to open: "example.com" gets https://; blank or unusable gives null.</summary>
    public static WebsiteAddress? NormalizeForOpening(string? url)
    {
        var text = (url ?? "").Trim();
        if (text.Length == 0) return null;
        if (!text.Contains("://", StringComparison.Ordinal)) text = "https://" + text;
        return Uri.TryCreate(text, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https" && uri.Host.Contains('.')
            ? new WebsiteAddress(uri.AbsoluteUri)
            : null;
    }
}

public static class AppThread
{
    public static Task<T> OnMainAsync<T>(Func<Task<T>> work) => MainThread.InvokeOnMainThreadAsync(work);

    public static Task OnMainAsync(Func<Task> work) => MainThread.InvokeOnMainThreadAsync(work);
}
