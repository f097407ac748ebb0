/*
 * Document type codes with explicit numbers from 0 to 15; no member has the value 2, so keep each
 * number when adding members.
 */
namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Document types.
    /// </summary>
    public enum F2DocumentType
    {
        None = 0,
        DossierDocument = 1,
        SecureEmailWrapper = 3,
        DossierMetadataDescription = 4,
        AttachedDossierDocument = 5,
        ApprovalProcessDocument = 6,
        Mail = 7,
        Journalized = 8,
        Other = 9,
        Original = 10,
        Incoming = 11,
        Outgoing = 12,
        PdfDocument = 13,
        RecieptDocument = 14,
        ExportXmlDocument = 15,
    }
}
