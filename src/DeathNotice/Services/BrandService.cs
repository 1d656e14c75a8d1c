using DeathNotice.Data;

namespace DeathNotice.Services;

public sealed class BrandService
{
    private readonly AppDatabase _database;
    private string? _displayName;

    public BrandService(AppDatabase database)
    {
        _database = database;
    }

    public string DisplayName
    {
        get => _displayName ?? AppBrand.DefaultDisplayName;
        // Blank or whitespace names are stored as null, so the getter falls back to
        // AppBrand.DefaultDisplayName.
        private set => _displayName = string.IsNullOrWhiteSpace(value) ? null : value;
    }

    /// <summary>The provider a new email account in the setup wizard is filed under.</summary>
    public string DefaultEmailProvider => "Email";

    /// <summary>This build names no utility companies; the wizard then files each utility under its service.</summary>
    public string? UtilityProvider(string serviceKind) => null;

    /// <summary>
    /// Sets the window title from the active app-brand when one is uploaded; otherwise the default build name.
    /// </summary>
    public void ApplyToChrome()
    {
        // The load is not awaited: the caller continues at once, and an exception from the load is
        // not seen here.
        _ = LoadAndApplyAsync();
    }

    private async Task LoadAndApplyAsync()
    {
        // The name is resolved before it is assigned so that the window title built next reflects
        // it.
        var name = AppBrand.ResolveDisplayName(await _database.GetActiveAppBrandDisplayNameAsync());
        DisplayName = name;
        AppBrand.ApplyWindowTitle();
    }
}
