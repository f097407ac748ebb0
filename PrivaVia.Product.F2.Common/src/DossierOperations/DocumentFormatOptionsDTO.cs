/*
 * Links one document of a dossier's mail options to the attachment format chosen for it. The copy
 * constructor copies all three ids and values, and a null original throws NullReferenceException.
 */
namespace PrivaVia.Product.F2.Common.DossierOperations
{
    public class DocumentFormatOptionsDTO
    {
        public long DossierMailOptionsId { get; set; }
        public long DocumentId { get; set; }
        public DocumentAttachmentFormat FormatOption { get; set; }

        public DocumentFormatOptionsDTO()
        {
        }

        public DocumentFormatOptionsDTO(DocumentFormatOptionsDTO original)
        {
            this.DossierMailOptionsId = original.DossierMailOptionsId;
            this.DocumentId = original.DocumentId;
            this.FormatOption = original.FormatOption;
        }

        public DocumentFormatOptionsDTO(long dossierMailOptionsId, long documentId, DocumentAttachmentFormat formatOption)
        {
            DossierMailOptionsId = dossierMailOptionsId;
            DocumentId = documentId;
            FormatOption = formatOption;
        }
    }
}
