using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// The format (original or PDF, cleaned or not) in which a document is attached when its
    /// dossier is mailed, under the dossier's DossierMailOptions. DefaultFormat is the user's
    /// default at the time the row was made.
    /// </summary>
    [Serializable]
    [Relation("DocumentFormatOptions")]
    public class DocumentFormatOptions : GenericBase
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public long DossierMailOptions_Id { get; set; }

        public long Documents_DocumentId { get; set; }

        public DocumentAttachmentFormat DocumentAttachmentFormat { get; set; }

        public DocumentAttachmentFormat DefaultFormat { get; set; }

        public DocumentFormatOptions()
        {
        }

        public DocumentFormatOptions(long dossierMailOptionsId, long documentId, DocumentAttachmentFormat format, DocumentAttachmentFormat defaultFormat)
        {
            DossierMailOptions_Id = dossierMailOptionsId;
            Documents_DocumentId = documentId;
            DocumentAttachmentFormat = format;
            DefaultFormat = defaultFormat;
        }

        public void SetMailOptionsId(long dossierMailOptionsId)
        {
            DossierMailOptions_Id = dossierMailOptionsId;
        }

        public void UpdateFormatOption(DocumentAttachmentFormat format)
        {
            DocumentAttachmentFormat = format;
        }

        public void UpdateFormatOptionDetails(DocumentFormatOptions other)
        {
            DocumentAttachmentFormat = other.DocumentAttachmentFormat;
            DefaultFormat = other.DefaultFormat;
        }

        /// <summary> The row of a client's format choice; the choice is also its default. </summary>
        public static explicit operator DocumentFormatOptions(DocumentFormatOptionsDTO dto) =>
            new DocumentFormatOptions(dto.DossierMailOptionsId, dto.DocumentId, dto.FormatOption, dto.FormatOption);
    }
}
