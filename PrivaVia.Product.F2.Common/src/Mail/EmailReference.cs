namespace PrivaVia.Product.F2.Common.Mail
{
   /// <summary>
   /// An e-mail dossier with its recipients and attachments; MetaData starts out empty.
   /// </summary>
   public class EmailReference
   {
      public long DossierNodeId { get; set; }

      public F2Dossier Dossier { get; set; }

      public EmailMetaData MetaData { get; set; }

      public EmailReference(long dossierNodeId)
      {
         DossierNodeId = dossierNodeId;
         MetaData = new EmailMetaData();
      }
   }
}
