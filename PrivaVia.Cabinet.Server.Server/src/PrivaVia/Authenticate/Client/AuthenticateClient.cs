// Stand-in for the client of the F2 authentication service, an outside sign-in service that is
// not part of this repository and is not rebuilt here: it refuses every login and every SSO token,
// so the server falls back to refusing access when it is set to use that service.
using System.ServiceModel;

namespace PrivaVia.Authenticate.Client
{
    public class AuthenticateClient
    {
        public string Url { get; }

        public AuthenticateClient(string url)
        {
            Url = url;
        }

        public F2AuthenticateService.UserInfo Authenticate(string userIP, string userName, string password)
            => throw new FaultException("The F2 authentication service is a stand-in here and refuses every login.");

        public string GetUserFromSSOToken(string ssoToken)
            => throw new FaultException("The F2 authentication service is a stand-in here and refuses every SSO token.");
    }
}

namespace PrivaVia.Authenticate.Client.F2AuthenticateService
{
    /// <summary>
    /// The user that the authentication service vouches for.
    /// </summary>
    public class UserInfo
    {
        public string UserName { get; set; }
    }
}
