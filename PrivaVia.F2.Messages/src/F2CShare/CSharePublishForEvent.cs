/*
 * Event for publishing to one recipient within a mass operation. Besides the BaseEvent envelope,
 * it names the recipient by key, display title and node party id. It also flags whether a
 * publication dossier is sent and whether this is an upload, and gives an optional case node and
 * an optional active window.
 */
using System;

namespace PrivaVia.F2.Messages.F2CShare
{
    public class CSharePublishForEvent : BaseEvent
    {
        public long MassOperationId { get; set; }
        public string RecipientKey { get; set; }
        public string RecipientDisplayTitle { get; set; }
        public long RecipientNodePartyId { get; set; }
        public bool SendPublicationDossier { get; set; }
        public bool IsUpload { get; set; }
        public string DossierTitle { get; set; }
        public long? CaseNodeId { get; set; }
        public DateTime? ActiveFrom { get; set; }
        public DateTime? ActiveTo { get; set; }

        /// <summary>
        /// The first five arguments go to BaseEvent and the rest are stored as given. There is no
        /// parameterless constructor, so every instance comes through this one.
        /// </summary>
        public CSharePublishForEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, long massOperationId, string recipientKey, string recipientDisplayTitle, long recipientNodePartyId, bool sendPublicationDossier, bool isUpload, string dossierTitle, long? caseNodeId, DateTime? activeFrom, DateTime? activeTo) : base(userId, organizationId, urgentSession, sentTime, eventId)
        {
            MassOperationId = massOperationId;
            RecipientKey = recipientKey;
            RecipientDisplayTitle = recipientDisplayTitle;
            RecipientNodePartyId = recipientNodePartyId;
            SendPublicationDossier = sendPublicationDossier;
            IsUpload = isUpload;
            DossierTitle = dossierTitle;
            CaseNodeId = caseNodeId;
            ActiveFrom = activeFrom;
            ActiveTo = activeTo;
        }
    }
}
