/*
 * Carries everything one F2 Manager publish needs in a single object. That is the original
 * arguments, the shadow dossier node, the documents, the recipient party ids, and two
 * mass-operation ids: one for creating the shadow dossier and one for publishing to external
 * stakeholders.
 */
using System.Collections.Generic;
using PrivaVia.F2.Messages.F2CShare;

namespace PrivaVia.Cabinet.Server.Server.F2Manager;

public class F2ManagerPublishMassOperationIds
{
    public long CreateShadowDossierMassOperationId { get; set; }

    public long PublishToExternalStakeholderMassOperationId { get; set; }
}

public class F2ManagerPublishCommand
{
    public F2ManagerPublishArgs Args { get; set; }
    public long ShadowDossierNodeId { get; set; }
    public List<DocumentReference> Documents { get; set; }
    public List<long> RecipientNodePartyIds { get; set; }
    public F2ManagerPublishMassOperationIds MassOperationIds { get; set; }

    /// <summary>
    /// Stores the given references as they are; the lists are shared with the caller, not copied.
    /// </summary>
    public F2ManagerPublishCommand(F2ManagerPublishArgs args, long shadowDossierNodeId, List<DocumentReference> documents,
        List<long> recipientNodePartyIds, F2ManagerPublishMassOperationIds massOperationIds)
    {
        Args = args;
        ShadowDossierNodeId = shadowDossierNodeId;
        Documents = documents;
        RecipientNodePartyIds = recipientNodePartyIds;
        MassOperationIds = massOperationIds;
    }
}
