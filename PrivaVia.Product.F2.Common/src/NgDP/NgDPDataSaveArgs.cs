/*
 * Arguments for saving a dossier's settings: post type, replyability, the send-as-mandatory flag
 * and an optional main document type. The four-argument constructor sets the core values. The
 * five-argument one calls it first and then sets MainDocument.
 */
namespace PrivaVia.Product.F2.Common.NgDP
{
    public class NgDPDataSaveArgs
    {
        public long DossierNodeId { get; set; }

        public PostType PostType { get; set; }

        public Replyability Replyability { get; set; }

        public bool SendAsMandatory { get; set; }

        /// <summary>
        /// Nullable; only the five-argument constructor or the serializer assigns it.
        /// </summary>
        public NgDPMainDocumentType? MainDocument { get; set; }

        [System.Obsolete("For serialization only")]
        public NgDPDataSaveArgs()
        {
            // Needed for serialization! Do not use...
        }

        [System.Obsolete("For task management only")]
        public NgDPDataSaveArgs(
            long dossierNodeId,
            PostType postType,
            Replyability replyability,
            bool sendAsMandatory,
            NgDPMainDocumentType mainDocument)
            : this(dossierNodeId, postType, replyability, sendAsMandatory)
        {
            MainDocument = mainDocument;
        }

        /// <summary>
        /// Leaves MainDocument null.
        /// </summary>
        public NgDPDataSaveArgs(
            long dossierNodeId,
            PostType postType,
            Replyability replyability,
            bool sendAsMandatory)
        {
            DossierNodeId = dossierNodeId;
            PostType = postType;
            Replyability = replyability;
            SendAsMandatory = sendAsMandatory;
        }
    }
}
