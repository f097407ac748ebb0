/*
 * Declares the two configuration settings that the login code reads to decide whether to use the
 * remote authentication service and where it is.
 */
using PrivaVia.F2.Configuration;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    public static class AuthenticationAppSettings
    {
        public static readonly F2MergeableAppSetting AuthenticationServerUrl = new F2MergeableAppSetting("AuthenticationServerUrl");

        public static readonly AppSetting<bool> UseAuthentificationService = new AppSetting<bool>("useAuthentificationService");
    }
}
