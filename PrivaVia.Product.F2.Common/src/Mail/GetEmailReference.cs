/*
 * A request and response pair for getting the email reference of a dossier, with an optional
 * document node id and a byte array of content.
 */
namespace PrivaVia.Product.F2.Common.Mail
{
   public class GetEmailReferenceArgs
   {
      public long DossierNodeId { get; set; }
   }

   public class GetEmailReferenceResult
   {
      public EmailReference EmailReference { get; set; }

      public long? DocumentNodeId { get; set; }

      public byte[] ZippedHtmlContent { get; set; }
   }
}
