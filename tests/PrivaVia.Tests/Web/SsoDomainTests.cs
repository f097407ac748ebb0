using System.Collections.Specialized;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.Authentication.Server;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.Web
{
    [Collection("AppSettingsProvider")]
    public class SsoDomainTests
    {
        [Fact]
        public void A_network_user_passes_only_from_a_required_domain()
        {
            // The domain list is comma-separated; spaces around names are dropped and case is
            // ignored, so "CORP" passes against "corp".
            AppSettingsProvider.Initialize(new NameValueCollection { ["RequiredDomain"] = "corp, other" });
            Assert.Equal("jdoe", AuthenticationUtility.VerifyUserDomainNameForSSO(@"CORP\jdoe"));
            Assert.Throws<AccessDeniedException>(() => AuthenticationUtility.VerifyUserDomainNameForSSO(@"EVIL\jdoe"));
            // Without FullUpn a user@domain name is refused, even when its domain is in the list.
            Assert.Throws<AccessDeniedException>(() => AuthenticationUtility.VerifyUserDomainNameForSSO("jdoe@corp"));

            // With FullUpn a subdomain of the required domain passes; "notcorp.com" ends in
            // "corp.com" as text yet must fail.
            AppSettingsProvider.Initialize(new NameValueCollection { ["RequiredDomain"] = "corp.com", ["LDAP.UsernameStyle"] = "FullUpn" });
            Assert.Equal("jdoe", AuthenticationUtility.VerifyUserDomainNameForSSO("jdoe@eu.corp.com"));
            Assert.Throws<AccessDeniedException>(() => AuthenticationUtility.VerifyUserDomainNameForSSO("jdoe@notcorp.com"));
        }
    }
}
