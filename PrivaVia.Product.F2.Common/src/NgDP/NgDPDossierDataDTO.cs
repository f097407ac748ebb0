/*
 * Stored settings of one dossier: post type, replyability, main document type and two
 * send-as-mandatory flags.
 */
namespace PrivaVia.Product.F2.Common.NgDP
{
    public class NgDPDossierDataDTO
    {
        public long DossierNodeId { get; set; }

        public PostType PostType { get; set; }

        public Replyability Replyability { get; set; }

        /// <summary>
        /// Allowed and Value are kept apart, so a stored value is carried alongside a separate
        /// permission flag.
        /// </summary>
        public bool SendAsMandatoryAllowed { get; set; }
        public bool SendAsMandatoryValue { get; set; }

        /// <summary>
        /// Unlike NgDPDataSaveArgs.MainDocument, this is not nullable.
        /// </summary>
        public NgDPMainDocumentType MainDocument { get; set; }

        [System.Obsolete("For serialization only")]
        public NgDPDossierDataDTO()
        {
        }

        public NgDPDossierDataDTO(
            long dossierNodeId,
            PostType postType,
            Replyability replyability,
            bool sendAsMandatoryAllowed, bool sendAsMandatoryValue,
            NgDPMainDocumentType mainDocument)
        {
            DossierNodeId = dossierNodeId;
            PostType = postType;
            Replyability = replyability;
            SendAsMandatoryAllowed = sendAsMandatoryAllowed;
            SendAsMandatoryValue = sendAsMandatoryValue;
            MainDocument = mainDocument;
        }
    }
}
