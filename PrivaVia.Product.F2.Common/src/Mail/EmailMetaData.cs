/*
 * Holds the parties and attachments of an email; the constructor starts every list empty rather
 * than null, so callers can add to them at once, while Sender stays null until it is set.
 */
namespace PrivaVia.Product.F2.Common.Mail
{
   using System.Collections.Generic;
   using Party;

   public class EmailMetaData
   {
      public List<MailPartyReference> ReplyTo { get; set; }

      public MailPartyReference Sender { get; set; }

      public List<MailPartyReference> To { get; set; }

      public List<MailPartyReference> Cc { get; set; }

      public List<MailPartyReference> Bcc { get; set; }

      public List<AttachedFile> Attachments { get; set; }

      public EmailMetaData() :
         base()
      {
         ReplyTo = new List<MailPartyReference>();
         To = new List<MailPartyReference>();
         Cc = new List<MailPartyReference>();
         Bcc = new List<MailPartyReference>();
         Attachments = new List<AttachedFile>();
      }
   }
}
