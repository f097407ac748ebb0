using System;
using System.IO;
using System.Net.Mail;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.MailQueue;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// The queue of outgoing dossier mails (MailQueue rows, read by the mail sending service).
    /// A mail is stored as its MIME text; a failed send leaves its error in ErrorResult.
    /// </summary>
    public class MailOutQueueHandler
    {
        /// <summary>
        /// Queues the mail of the dossier for sending from mailBox through mailServer by the user. The
        /// Bcc receivers, which the MIME text leaves out, and an extended SMTP mail's envelope sender
        /// and recipients (as MailQueueEntry's XML) go beside it.
        /// </summary>
        public void Enqueue(MailMessage message, long dossierNodeId, string mailBox, string mailServer, MailServerTypes mailServerType,
            string sentOnBehalfOfEmailAccount, bool sendSecure, UserInfo userInfo)
        {
            var envelope = message as PrivaVia.Mail.MailMessage;
            var entry = new MailQueueEntry { SmtpFrom = envelope?.SmtpFrom, SmtpTo = envelope?.SmtpTo };
            var db = new DBHandler();
            var cmd = db.BuildCommand(@"insert into MailQueue (MailServerType, MailBox, Mailserver, Contents, BccReceivers, MailFormat, DossierNodeId, SentOnBehalfOfEmailAccount,
 StaffId, OrganizationId, SendSecure, Retries, SmtpTo, SmtpFrom)
values (@MailServerType, @MailBox, @Mailserver, @Contents, @BccReceivers, 'eml', @DossierNodeId, @SentOnBehalfOfEmailAccount,
 @StaffId, @OrganizationId, @SendSecure, 0, @SmtpTo, @SmtpFrom)");
            cmd.Parameters.AddWithValue("@MailServerType", (int)mailServerType);
            cmd.Parameters.AddWithValue("@MailBox", (object)mailBox ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Mailserver", (object)mailServer ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Contents", ToMime(message));
            cmd.Parameters.AddWithValue("@DossierNodeId", dossierNodeId);
            cmd.Parameters.AddWithValue("@SentOnBehalfOfEmailAccount", (object)sentOnBehalfOfEmailAccount ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@SendSecure", sendSecure);
            cmd.Parameters.AddWithValue("@BccReceivers", message.Bcc.Count == 0 ? (object)DBNull.Value : string.Join(";", message.Bcc.Select(a => a.Address)));
            cmd.Parameters.AddWithValue("@StaffId", userInfo.StaffId);
            cmd.Parameters.AddWithValue("@OrganizationId", (object)userInfo.OrganizationId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@SmtpTo", (object)entry.GetSmtpToAsXml() ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@SmtpFrom", entry.GetSmtpFromAsXml());
            db.ExecuteNonQuery(cmd);
        }

        /// <summary> Puts the dossier's failed mails back for sending; gives how many there were. </summary>
        public int ClearErrorResult(long dossierNodeId)
        {
            var db = new DBHandler();
            var cmd = db.BuildCommand("update MailQueue set ErrorResult = null, Retries = 0 where DossierNodeId = @dossierNodeId and ErrorResult is not null");
            cmd.Parameters.AddWithValue("@dossierNodeId", dossierNodeId);
            return db.ExecuteNonQuery(cmd);
        }

        /// <summary> The mail's MIME text, as SmtpClient writes it to a pickup directory. </summary>
        private static byte[] ToMime(MailMessage message)
        {
            var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            try
            {
                using (var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = directory })
                    client.Send(message);
                return File.ReadAllBytes(Directory.GetFiles(directory)[0]);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
