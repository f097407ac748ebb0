/*
 * Describes an email attachment and lets a collection view tell instances apart; AreEqual and
 * GetIdentifier both ignore the raw Content and the DocumentType.
 */
namespace PrivaVia.Product.F2.Common.Mail
{
   using PrivaVia.Utility;

   public class AttachedFile : ICollectionViewItemIdentifier
   {
      public long? DocumentNodeId { get; set; }

      public string Title { get; set; }

      public string Extension { get; set; }

      public byte[] Content { get; set; }

      public string ContentMD5Sum { get; set; }

      public F2DocumentType DocumentType { get; set; }

      public bool AreEqual(ICollectionViewItemIdentifier obj)
      {
         var af = obj as AttachedFile;

         return af != null &&
                af.DocumentNodeId == DocumentNodeId &&
                af.Title == Title &&
                af.Extension == Extension &&
                af.ContentMD5Sum == ContentMD5Sum;
      }

      public int GetIdentifier()
      {
         // With a node id the hash uses the id, title and extension; without one, the MD5 text
         // takes the id's place.
         if (DocumentNodeId.HasValue)
            return HashCodeHelper.CalculateHash(DocumentNodeId.Value, Title, Extension);

         return HashCodeHelper.CalculateHash(Title, Extension, ContentMD5Sum);
      }
   }
}
