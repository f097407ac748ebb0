/*
 * Checks the custom F2 session grant on a Ramone OAuth2 session. The stub answers the token path
 * with a bearer token and any other path with plain text, capturing each request's Authorization
 * header. The test expects the session id, client id and secret in the form body, no Authorization
 * header on the token request, and the token sent as a Bearer header on later requests.
 */
using System;
using PrivaVia.F2.Rest.Interface;
using Ramone;
using Ramone.OAuth2;
using Xunit;

namespace PrivaVia.Tests.Web
{
    public class F2SessionTokenTests
    {
        [Fact]
        public void An_F2_session_id_is_traded_for_an_access_token_that_the_session_then_sends()
        {
            string authorization = null;
            using (var server = new LocalServer((request, body) =>
            {
                authorization = request.Headers["Authorization"];
                return request.Url.AbsolutePath == "/token"
                    ? ("application/json", "{\"access_token\":\"tok-42\",\"token_type\":\"bearer\",\"expires_in\":3600}")
                    : ("text/plain", "ok");
            }))
            {
                var session = RamoneConfiguration.NewSession(new Uri(server.BaseUrl)).OAuth2_Configure(new OAuth2Settings
                {
                    TokenEndpoint = new Uri(server.BaseUrl + "token"), ClientID = "f2client", ClientSecret = "secret",
                    ClientAuthenticationMethod = OAuth2Settings.DefaultClientAuthenticationMethods.RequestBody
                });

                var token = session.OAuth2_GetAccessTokenFromF2SessionId("5b0a6f2d");

                Assert.Equal("tok-42", token.access_token);
                Assert.Null(authorization);
                // UnescapeDataString undoes the form encoding, so the expected text can show the
                // grant type URI unescaped.
                Assert.Equal("grant_type=http://privavia.com/casefile/f2session-grant/&f2session_id=5b0a6f2d&client_id=f2client&client_secret=secret",
                    Uri.UnescapeDataString(server.LastBody));
                // The response is disposed at once; only the header the stub captured for this
                // request matters.
                using (session.Bind("parties").Get()) { }
                Assert.Equal("Bearer tok-42", authorization);
            }
        }
    }
}
