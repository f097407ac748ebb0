using System;
using System.IO;
using System.Net.Mail;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common.MailQueue;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// The queue of outgoing dossier mails (MailQueue rows, read by the mail sending service).
    /// A mail is stored as its MIME text; a failed send leaves its error in ErrorResult.
    /// </summary>
    public class MailOutQueueHandler
    {
        /// <summary> Queues the mail of the dossier for sending from mailBox through mailServer. </summary>
        public void Enqueue(MailMessage message, long dossierNodeId, string mailBox, string mailServer, MailServerTypes mailServerType,
            string sentOnBehalfOfEmailAccount, bool sendSecure)
        {
            var db = new DBHandler();
            var cmd = db.BuildCommand(@"insert into MailQueue (MailServerType, MailBox, Mailserver, Contents, MailFormat, DossierNodeId, SentOnBehalfOfEmailAccount, SendSecure, Retries)
values (@MailServerType, @MailBox, @Mailserver, @Contents, 'eml', @DossierNodeId, @SentOnBehalfOfEmailAccount, @SendSecure, 0)");
            cmd.Parameters.AddWithValue("@MailServerType", (int)mailServerType);
            cmd.Parameters.AddWithValue("@MailBox", (object)mailBox ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Mailserver", (object)mailServer ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Contents", ToMime(message));
            cmd.Parameters.AddWithValue("@DossierNodeId", dossierNodeId);
            cmd.Parameters.AddWithValue("@SentOnBehalfOfEmailAccount", (object)sentOnBehalfOfEmailAccount ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@SendSecure", sendSecure);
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
