/*
 * Holds the trimmed IdentityProviders.WebRoot app setting, which replaces $webroot$ in configured
 * provider endpoints.
 */
using PrivaVia.Utility;

namespace PrivaVia.OpenID
{
    public static class OpenIdAppSettings
    {
        public static MergeableAppSetting IdentityProvidersWebRoot = new MergeableAppSetting("IdentityProviders.WebRoot", null, false, null, AppSetting.TrimSetting.EnableTrim);
    }
}
