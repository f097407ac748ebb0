/*
 * Contract for checking a recipient's sign-up status and sending raw EML bytes.
 */
using System.Net.Mail;

namespace PrivaVia.F2.M4Mail.Gateway
{
    public interface IM4MailGateway
    {
        bool SignedUp(string recipientExternalId, string recipientCpr, string recipientEmailAddress);
        void Send(byte[] eml);
    }
}
