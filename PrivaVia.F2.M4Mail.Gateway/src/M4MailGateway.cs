using System;
using Ramone;

namespace PrivaVia.F2.M4Mail.Gateway
{
    /// <summary>
    /// The calls to M4's web API, at the address in the setting M4Mail.M4ApiUrl.
    /// </summary>
    public partial class M4MailGateway
    {
        /// <summary>
        /// GET recipients?externalId=..&amp;cpr=..&amp;email=.. answers the recipient as JSON.
        /// </summary>
        public bool SignedUp(string recipientExternalId, string recipientCpr, string recipientEmailAddress)
        {
            var session = RamoneConfiguration.NewSession(new Uri(HostUrl));
            using (var response = session.Bind("recipients{?externalId,cpr,email}", new { externalId = recipientExternalId, cpr = recipientCpr, email = recipientEmailAddress }).AsJson().Get<Recipient>())
            {
                var signedUp = false;
                HandleHttpResponse(response, () => signedUp = response.Body.SignedUp);
                return signedUp;
            }
        }

        /// <summary>
        /// POST mails with the EML as message/rfc822.
        /// </summary>
        public void Send(byte[] eml)
        {
            var session = RamoneConfiguration.NewSession(new Uri(HostUrl));
            using (var response = session.Bind("mails").ContentType("message/rfc822").Post(eml))
                HandleHttpResponse(response, () => Logger.InfoFormat("Sent a mail of {0} bytes to M4", eml.Length));
        }
    }
}
