/*
 * Upload and download links both go through SendLink, which checks write access on the dossier,
 * stores a publication and creates one collaboration-user party and one keyed participant per
 * recipient. It then starts a mass operation and publishes a CSharePublishCommand on the bus.
 * FetchLinkInfoForDossier reads the publications and participants back into one list of links.
 * PrepareCSharePublishingDossier builds a per-recipient mail dossier by merging an upload or
 * download HTML template with the link, the dates and the recipient's fields. Most other public
 * members pass straight through to one of three handlers held by the service.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.License;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.CShare;
using PrivaVia.Product.F2.Common.DocumentSharing;
using PrivaVia.Product.F2.Common.License;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.StringUtility;
using PrivaVia.Utility;

using PrivaVia.JWT;
using PrivaVia.Security;

using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.MassOperationsStatus;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.EncodingTools;
using PrivaVia.Cabinet.Server.Server.F2Manager;
using PrivaVia.Log;
using PrivaVia.Castle;
using Rebus.Bus;
using System;
using System.Collections.Generic;
using System.Linq;

using DossierOperations = PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Cabinet.Server.Server.CShare;

/// <summary>
/// Creates, lists and deactivates external share links on a dossier and queues the background job
/// that builds the e-mails for them.
/// </summary>
public class CShareService
{
    /// <summary>
    /// Each service instance creates its own three handlers, and every method of that instance
    /// reuses them.
    /// </summary>
    private CShareDocumentHandler CShareDocumentHandler { get; } = new();
    private CShareParticipantHandler CShareParticipantHandler { get; } = new();
    private CSharePublicationHandler CSharePublicationHandler { get; } = new();
    private static readonly LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
    /// <summary>
    /// This is resolved from the container on every access and never cached. CurrentUserInformation
    /// and CurrentUserInfo read through it as well, so they always reflect the current context.
    /// </summary>
    public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
    protected ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
    protected EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;
    private LicenseInformation LicenseInformation => ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>().LicenseInformation;

    private static readonly ILog Logger = LogManager.GetLogger(typeof(CShareService));

    public SendUploadLinkDTO SendUploadLink(SendUploadLinkArgs args)
    {
        var publication = new CSharePublication(args);
        var sendLinkDTO = SendLink(args, publication);

        // Only the two ids are copied from the shared SendLinkDTO into the upload-specific result.
        return new SendUploadLinkDTO
        {
            PublicationId = sendLinkDTO.PublicationId,
            MassOperationId = sendLinkDTO.MassOperationId
        };
    }

    public SendDownloadLinkDTO SendDownloadLink(SendDownloadLinkArgs args)
    {
        var publication = new CSharePublication(args);
        var sendLinkDTO = SendLink(args, publication);

        // This is built the same way as the upload result, from the same two ids.
        return new SendDownloadLinkDTO
        {
            PublicationId = sendLinkDTO.PublicationId,
            MassOperationId = sendLinkDTO.MassOperationId
        };
    }

    /// <summary>
    /// Deactivation sets the participant's ActiveTo to now instead of deleting the row, so the link
    /// still shows in listings with its end time.
    /// </summary>
    public DeactivateLinkDTO DeactivateLink(DeactivateLinkArgs args)
    {
        var activeTo = UpdatePartipantActiveTo(args.Keys);

        return new DeactivateLinkDTO
        {
            ActiveTo = activeTo
        };
    }

    public long CreateDocument(CShareDocument document) =>
        CShareDocumentHandler.Create(document);

    internal void CreateParticipant(CShareParticipant cShareParticipant) =>
       CShareParticipantHandler.Create(cShareParticipant);

    internal long CreatePublication(CSharePublication cSharePublication) =>
        CSharePublicationHandler.Create(cSharePublication);

    public void UpdatePublication(CSharePublication cSharePublication) =>
        CSharePublicationHandler.Update(cSharePublication);

    public CShareParticipant FetchCShareParticipant(string key) =>
        CShareParticipantHandler.Get(key);

    public FetchLinkInfoDTO FetchLinkInfoForDossier(FetchLinkInfoArgs args)
    {
        var retVal = new FetchLinkInfoDTO
        {
            DossierNodeId = args.DossierNodeId
        };

        // Only parties of type CollaborationUser are loaded. A participant whose NodePartyId is
        // not among them gets a null ShareParty below.
        var externalParties = EsdhPartyHandler.GetNodePartiesByPartyType(args.DossierNodeId, new HashSet<PartyType>
        {
            PartyType.CollaborationUser
        }, this.CurrentUserInfo);

        var publications = CSharePublicationHandler.GetByDossierNodeId(args.DossierNodeId);

        foreach (var publication in publications)
        {
            // Resolved once per publication, since all of its participants share the same sharer.
            var sharedBy = publication.SharedByStaffId.HasValue ? EmployeeHandler.GetUserInfoBasic(publication.SharedByStaffId.Value).Username : null;
            // The link type comes from the publication, so every participant of one publication
            // shows the same type.
            var type = publication.IsUpload ? LinkTypeEnum.UploadLink : LinkTypeEnum.DownloadLink;

            var participants = CShareParticipantHandler.GetByPublicationId(publication.Id);

            foreach (var participant in participants)
            {
                // ToDate prefers the participant's own ActiveTo, which is set on deactivation,
                // over the publication's. For example, a participant deactivated at 10:00 on a
                // publication active until next week shows 10:00. The link is CShareURL with the
                // participant's key appended.
                var item = new FetchLinkInfoItemDTO
                {
                    ShareParty = externalParties.FirstOrDefault(p => p.Id == participant.NodePartyId),
                    SharedBy = sharedBy,
                    SharedDateTime = publication.SharedDateTime,
                    LinkType = type,
                    FromDate = publication.ActiveFrom,
                    ToDate = participant.ActiveTo ?? publication.ActiveTo,
                    Link = $"{F2ManagerAppSettings.CShareURL}{participant.Key}",
                    Key = participant.Key
                };
                // One item is added per participant, so a publication with three recipients yields
                // three rows.
                retVal.Items.Add(item);
            }
        }

        return retVal;
    }

    public List<CShareDocument> GetDocuments(long cShareId) =>
        CShareDocumentHandler.Get(cShareId);

    public CShareParticipant GetParticipant(string key, bool checkParty = true) =>
        CShareParticipantHandler.Get(key, checkParty);

    public CSharePublication GetPublication(long cShareId) =>
        CSharePublicationHandler.Get(cShareId);

    internal List<CSharePublication> GetPublicationByDossierNodeId(long dossierNodeId) =>
        CSharePublicationHandler.GetByDossierNodeId(dossierNodeId);

    public List<CSharePublication> GetExpiredAndUnnotifiedPublications() =>
        CSharePublicationHandler.GetExpiredAndUnnotified();

    public CSharePublication FetchCSharePublication(FetchCSharePublicationArgs args)
    {
        return CSharePublicationHandler.Get(args.Id);
    }

    public List<CShareParticipant> FetchCShareParticipants(FetchCShareParticipantArgs args) =>
        CShareParticipantHandler.GetByPublicationId(args.PublicationId);

    /// <summary>
    /// Needs write access on the dossier; the check runs before anything is created, so a refusal
    /// leaves no publication or party behind.
    /// </summary>
    private SendLinkDTO SendLink(SendLinkArgs args, CSharePublication cSharePublication)
    {
        var dossier = new F2DossierHandler().ProtectedRead(args.DossierNodeId);
       
        // The write check uses the NodeId of the dossier that was read, and the error message
        // shows its title and document number.
        if (!AccessHandler.AccessRightWrite(dossier.NodeId, CurrentUserInfo.StaffId))
            throw new UIApplicationException(_("You do not have write access to the dossier '{0} (dossier id: {1})'", dossier.Title, dossier.DocumentNumber));

        // This returned id is the one placed in the result DTO and in the queued command.
        var cSharePublicationId = CSharePublicationHandler.Create(cSharePublication);

        foreach (var externalUser in args.SelectedUsers)
        {
            // Every recipient is forced to be a collaboration user, which is the party type
            // FetchLinkInfoForDossier looks for.
            externalUser.Type = PartyType.CollaborationUser;

            // The party is created on the dossier for the recipient, with the access-update action
            // and the final flag passed on as given.
            var nodePartyId = EsdhPartyHandler.CreateNodeParty(dossier, externalUser,
                EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo, true);

            // Each participant gets its own random key, which forms the end of its link.
            var participant = new CShareParticipant(CShareUtility.GenerateCShareKey(), cSharePublication.Id, nodePartyId!.Value, cSharePublication.ActiveTo);
            CShareParticipantHandler.Create(participant);
        }

        // Runs only after all participants exist, because the queued job reads them by publication
        // id.
        var massOperationId = StartQueueHandlerMassOperationForPublishing(dossier, cSharePublicationId, args);

        var dto = new SendLinkDTO
        {
            PublicationId = cSharePublicationId,
            MassOperationId = massOperationId
        };

        return dto;
    }

    private DateTime UpdatePartipantActiveTo(List<string> keys)
    {
        // One timestamp is used for every key, so all links deactivated together end at the same
        // moment.
        var activeTo = DateTime.Now;
        foreach (var key in keys)
        {
            // No null check: a key that matches no participant fails here, and participants
            // already updated stay updated.
            var participant = CShareParticipantHandler.Get(key);
            participant.SetActiveTo(activeTo);
            CShareParticipantHandler.Update(participant);
        }

        return activeTo;
    }

    private long StartQueueHandlerMassOperationForPublishing(F2Dossier dossier, long publicationId, SendLinkArgs args)
    {
        // Before a download link is sent, the dossier's documents are locked for good, unless they
        // are already locked for good or the dossier was already mailed.
        if (args.LinkType == LinkTypeEnum.DownloadLink &&
            !dossier.DocumentsPermanentlyLocked && dossier.MailSendDate == null)
        {

            new DossierService().PermanentlyLockDocumentsOnDossier(dossier.NodeId);
        }

        // The mass operation counts one step per selected recipient.
        var massOperationId = GetMassOperationIds(false, args.SelectedUsers.Count);

        // The published command carries the current user, organization and urgent timestamp, the
        // current time, a new message id, and the dossier, publication and mass operation ids. It
        // also carries the SendingMail flag and a flag that is true only for upload links.
        var bus = ObjectContainer.PrivaViaInstance.Resolve<IBus>();

        // The message is published synchronously, so a failure to publish reaches the caller after
        // the publication and participants already exist.
        bus.Advanced.SyncBus.Publish(new CSharePublishCommand(
           CurrentUserInformation.CurrentUserId, CurrentUserInformation.CurrentOrganizationId,
           CurrentUserInfo.UrgentSetDateTime,
           DateTime.Now, Guid.NewGuid(), dossier.NodeId, publicationId, massOperationId, args.SendingMail, LinkTypeEnum.UploadLink == args.LinkType)
       );

        return massOperationId;
    }

    private long GetMassOperationIds(bool sendPublicationDossiers, int numberOfParticipants)
    {
        // The only call in this class passes false, so the "Create e-mails" title and text are the
        // ones used here. The step count is the number of recipients, and the remaining arguments
        // are fixed values.
        var massOperationsStatusHandler = new MassOperationsStatusHandler();

        return massOperationsStatusHandler.StartMassOperation(
            sendPublicationDossiers ? "Publish to external stakeholders" : "Create e-mails for external stakeholders",
            sendPublicationDossiers ? "Publishing to external stakeholders" : "Creating e-mails for external stakeholders",
            numberOfParticipants, false, 1, 0, CurrentUserInfo
            );
    }

    /// <summary>
    /// Builds one dossier per recipient with the merged mail body, and sends it only when asked to.
    /// </summary>
    public long PrepareCSharePublishingDossier(string recipientKey, long recipientNodePartyId, string dossierTitle, long? caseNodeId, bool sendPublicationDossier, bool isUpload, DateTime? activeFrom, DateTime? activeTo)
    {
        // The recipient party is read with the current user's info and becomes the only party on
        // the new dossier.
        var recipient = EsdhPartyHandler.GetNodeParty(recipientNodePartyId,CurrentUserInfo);
        // The merged HTML becomes the dossier's mail body. The dossier is created under
        // caseNodeId, which may be null, with delivery type ExportToFiles.
        var dossierNodeId = new F2DossierHandler().CreateBasicDossier(CurrentUserInfo, dossierTitle, GenerateMailBodyForCSharePublishingMail(GetMergeDataFields(recipient, recipientKey, activeFrom, activeTo), isUpload), false, caseNodeId, new List<EsdhParty> { recipient }, DossierOperations.DeliveryTypes.ExportToFiles);

        // When sendPublicationDossier is false, the dossier is left unsent and only its id is
        // returned.
        if (sendPublicationDossier)
            new DossierService().SendDossier(new DossierOperations.SendWithCheckArgs
            {
                DossierNodeId = dossierNodeId,
                DossierWasJustCreated = true
            }, null);

        return dossierNodeId;
    }

    /// <summary>
    /// The merge keys "cshare_link", "cshare_activefrom" and "cshare_activeto", plus fields
    /// prefixed "recipient_", are the placeholders the templates may use.
    /// </summary>
    private string GenerateMailBodyForCSharePublishingMail(CShareMergeFields mergeData, bool isUpload)
    {
        var templateContent = GetHTMLForCSharePublishingMail(isUpload);

        // A date entry holds null when the matching DateTime? is null. Otherwise it holds the
        // value formatted with ToDefaultDateTimeString. The link entry is CShareURL followed by
        // the participant's key.
        var mergeDataHashTable = new System.Collections.Hashtable
        {
            { "cshare_link", $"{F2ManagerAppSettings.CShareURL}{mergeData.cShareKey}"},
            { "cshare_activefrom", mergeData.visibleStartDate?.ToDefaultDateTimeString()},
            { "cshare_activeto", mergeData.visibleEndDate?.ToDefaultDateTimeString()}
        };

        // The recipient's fields go into the same table under the "recipient_" prefix, so one
        // merge pass fills both kinds of placeholder.
        new PartyMergeDataExtractor().AddSinglePartyToMergeData(mergeData.recipient, "recipient_", "", mergeDataHashTable);

        // The merge runs on whichever template was loaded, so the fallback template is filled from
        // the same table.
        templateContent = TextMerge.Merge(templateContent, mergeDataHashTable);

        return templateContent;
    }

    private string GetHTMLForCSharePublishingMail(bool isUpload)
    {
        // The upload template is chosen for upload links and the download template for every other
        // case.
        var documentName = isUpload ? CShareUtility.CSharePublishingUploadLinkTemplate : CShareUtility.CSharePublishingDownloadLinkTemplate;
        var htmlTemplateHandler = new F2HtmlTemplateHandler(new F2DossierHandler());

        // Any failure while reading the chosen template is logged, and the empty template is used
        // instead, so the mail body is still produced.
        try
        {
            var documentContent = htmlTemplateHandler.GetCSharePublishingMailContent(documentName);
            return EncodingUtility.GetString(documentContent);

        }
        catch (Exception e)
        {
            // Only the exception message is logged, not the stack trace.
            Logger.ErrorFormat("Could not read Document Content from file: {0}, error: {1}", documentName, e.Message);
            return GetEmptyCSharePublishingMailTemplateString();
        }
    }

    private string GetEmptyCSharePublishingMailTemplateString()
    {
        var htmlTemplateHandler = new F2HtmlTemplateHandler(new F2DossierHandler());

        // This read has no try/catch, so a failure here reaches the caller of
        // GetHTMLForCSharePublishingMail.
        var documentContent = htmlTemplateHandler.GetEmptyCSharePublishingMailContent();
        return EncodingUtility.GetString(documentContent);
    }

    private CShareMergeFields GetMergeDataFields(EsdhParty recipient, string cShareKey, DateTime? activeFrom, DateTime? activeTo)
    {
        // This gathers the four values that GenerateMailBodyForCSharePublishingMail needs into one
        // object.
        return new CShareMergeFields()
        {
            recipient = recipient,
            cShareKey = cShareKey,
            visibleStartDate = activeFrom,
            visibleEndDate = activeTo,
        };
    }

    /// <summary>
    /// This holder is used only to carry the merge values from PrepareCSharePublishingDossier into
    /// GenerateMailBodyForCSharePublishingMail.
    /// </summary>
    private class CShareMergeFields
    {
        public EsdhParty recipient;
        public string cShareKey;
        public DateTime? visibleStartDate;
        public DateTime? visibleEndDate;
    }

}
