using PrivaVia.Database.Generic;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.NgDP;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    /// <summary>
    /// The digital post choices stored for a dossier, one row a dossier.
    /// </summary>
    [Relation("NgDPDossierData")]
    public class NgDPDossierData
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = false)]
        public long DossierNodeId { get; set; }

        public PostType PostType { get; set; }

        public Replyability Replyability { get; set; }

        public bool SendAsMandatory { get; set; }

        public NgDPMainDocumentType MainDocument { get; set; }

        [System.Obsolete("For serialization only")]
        public NgDPDossierData()
        {
        }

        public NgDPDossierData(long dossierNodeId, PostType postType, Replyability replyability, bool sendAsMandatory, NgDPMainDocumentType mainDocument)
        {
            DossierNodeId = dossierNodeId;
            PostType = postType;
            Replyability = replyability;
            SendAsMandatory = sendAsMandatory;
            MainDocument = mainDocument;
        }

        /// <summary>
        /// While the dossier is unsent and the system-level replyability is obligatory, the
        /// replyability is the default of the sender's unit, whatever was stored.
        /// </summary>
        public void ForceObligatoryReplyability(bool isSent, EsdhParty sender)
        {
            if (isSent || !NgDPAppSettings.NgDPSystemReplyabilityIsObligatory.Value)
                return;
            Replyability = NgDPAppSettings.DefaultReplyability(NgDPService.GetSendingUnitDocId(sender));
        }

        public NgDPDossierDataDTO ToDTO(bool sendAsMandatoryAllowed) =>
            new NgDPDossierDataDTO(DossierNodeId, PostType, Replyability, sendAsMandatoryAllowed, SendAsMandatory, MainDocument);
    }
}
