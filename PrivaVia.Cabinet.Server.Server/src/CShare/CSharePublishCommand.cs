/*
 * Defines a message asking for a dossier to be published through CShare. It carries the dossier,
 * publication and mass-operation ids, a flag for sending the publication dossier and an upload
 * flag. The common sender, organization, timing and event-id values pass straight to the base
 * event.
 */
using PrivaVia.F2.Messages;
using System;

namespace PrivaVia.Cabinet.Server.Server.CShare;

public class CSharePublishCommand : BaseEvent
{
    public long DossierNodeId { get; set; }
    public long MassOperationId { get; set; }
    public long PublicationId { get; set; }
    public bool SendPublicationDossier { get; set; }
    public bool IsUpload {  get; set; }

    public CSharePublishCommand(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, long dossierNodeId,
        long publicationId, long massOperationId, bool sendPublicationDossier, bool isUpload) : base(userId, organizationId, urgentSession, sentTime, eventId)
    {
        DossierNodeId = dossierNodeId;
        PublicationId = publicationId;
        MassOperationId = massOperationId;
        SendPublicationDossier = sendPublicationDossier;
        IsUpload = isUpload;
    }
}
