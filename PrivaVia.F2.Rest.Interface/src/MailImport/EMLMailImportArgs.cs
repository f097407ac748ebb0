/*
 * Arguments for importing a mail file into a named mailbox; Delivery is a string for which two
 * named constants are provided.
 */
using Ramone.IO;

namespace PrivaVia.F2.Rest.Interface.MailImport
{
    public class EMLMailImportArgs
    {
        public const string EMailDelivery = "Email";
        public const string M4MailDelivery = "M4mail";

        public IFile File { get; set; }
        public string MailBox { get; set; }
        public string Delivery { get; set; }
    }
}
