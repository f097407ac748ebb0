/*
 * Checks that M4MailGateway sends its sign-up queries and its mail upload to the API address taken
 * from the M4Mail.M4ApiUrl setting. A local HTTP server records each request path and answers
 * sign-up queries with JSON.
 */
using System.Collections.Specialized;
using System.Text;
using PrivaVia.F2.M4Mail.Gateway;
using PrivaVia.Tests.Web;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.Mail
{
    [Collection("AppSettingsProvider")]
    public class M4MailGatewayTests
    {
        [Fact]
        public void The_sign_up_check_and_the_send_go_to_the_M4_api_at_the_address_in_its_setting()
        {
            AppSettingsProvider.Initialize(new NameValueCollection());
            var paths = new List<string>();
            using (var server = new LocalServer((r, body) =>
            {
                paths.Add(r.Url.PathAndQuery);
                // Only the recipients path gets a JSON answer, and signedUp is true for just one
                // CPR value, so the two SignedUp calls below expect true and then false.
                return r.Url.AbsolutePath == "/m4/recipients"
                    ? ("application/json", "{\"signedUp\":" + (r.QueryString["cpr"] == "0101701234" ? "true" : "false") + "}")
                    : ("text/plain", "");
            }))
            {
                // BaseUrl ends with a slash, since the asserted paths start with /m4/.
                TestSetup.Settings.Values["M4Mail.M4ApiUrl"] = server.BaseUrl + "m4";
                try
                {
                    var gateway = new M4MailGateway();

                    Assert.True(gateway.SignedUp("x1", "0101701234", "bo@example.org"));
                    Assert.False(gateway.SignedUp("x2", "0202802345", "cy@example.org"));
                    gateway.Send(Encoding.UTF8.GetBytes("Subject: Hej\r\n\r\nTekst\r\n"));

                    // paths[1] is the second sign-up query and paths[2] is the send; the @ in the
                    // email is expected percent-encoded as %40.
                    Assert.Equal("/m4/recipients?externalId=x1&cpr=0101701234&email=bo%40example.org", paths[0]);
                    Assert.Equal("/m4/mails", paths[2]);
                    Assert.Equal("message/rfc822", server.LastContentType);
                    Assert.Equal("Subject: Hej\r\n\r\nTekst\r\n", server.LastBody);
                }
                finally
                {
                    // Removed in finally so the URL setting does not carry over to other tests in
                    // the AppSettingsProvider collection.
                    TestSetup.Settings.Values.Remove("M4Mail.M4ApiUrl");
                }
            }
        }
    }
}
