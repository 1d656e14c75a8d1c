using DeathNotice.Services;

namespace DeathNotice.Components;

public static class UserProfileService
{
    /// <summary>Lays the page out in the reading direction of the profile's language.</summary>
    public static void Subscribe(Page page)
        => page.FlowDirection = LocalizationResourceManager.Instance.CurrentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
}
