/*
 * Builds a dossier from in-memory files for the agenda workflow and places it where the current
 * user can reach it. CreateDossierWithAttachment first sanitizes the file names and, if asked,
 * collects meeting participants and stakeholders from the case. It then picks the owner from the
 * case's AccessInherit flag and creates the dossier with its documents. Finally it adds the
 * dossier to the user's inbox, to the organization archive when the user has an organization, and
 * to a meeting dossier bucket if one is given. All user data is read through the current user
 * service, which is resolved from the container on each property read.
 */
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Utility;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer;
public class AgendaDossierHelper
{
    /// <summary>
    /// This is resolved from the container on every access, so each CurrentUserInfo read goes
    /// through the container again.
    /// </summary>
    public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
    private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
    private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

    public AgendaDossierHelper() { }

    /// <summary>
    /// Creata a dossier and attach files to datanodes. The dossier is also added to case specified by case id
    /// </summary>
    /// <param name="files"></param>
    /// <param name="caseNodeId"></param>
    /// <param name="filenames"></param>
    /// <param name="dossierTitle"></param>
    /// <param name="addMailInfo"></param>
    /// <param name="documentNodeIds"></param>
    /// <param name="meetingDossierId"></param>
    /// <param name="bucketToAddDossierTo">Optional - if the dossier to create should be added to it's own bucket.</param>
    /// <returns></returns>
    public long CreateDossierWithAttachment(List<byte[]> files, long caseNodeId, string dossierTitle, List<string> filenames, bool addMailInfo, out List<long> documentNodeIds, out long? meetingDossierId, long? bucketToAddDossierTo = null, string addingComment = null)
    {
        var dossierHandler = new F2DossierHandler();
        var agendaCaseHandler = new CaseHandler();
        var dossierLocationService = new DossierLocationService();

        // Select keeps order and count, so validFilenames matches filenames index by index. A null
        // filenames list throws ArgumentNullException here.
        var validFilenames = filenames.Select(filename => FileUtils.StripInvalidFileNameCharacters(filename, AgendaAppSettings.InvalidFileNameCharacterMapping)).ToList();

        List<EsdhParty> participants = new List<EsdhParty>();
        List<EsdhParty> stakeholders = new List<EsdhParty>();

        // When addMailInfo is false, both party lists stay empty rather than null, so the create
        // call still receives valid lists.
        if (addMailInfo)
        {
            participants = EsdhPartyHandler.GetMeetingParticipantsForCase(caseNodeId, CurrentUserInfo);
            stakeholders = EsdhPartyHandler.GetMeetingStakeholdersForCase(caseNodeId, CurrentUserInfo);
        }

        // If the case has AccessInherit set, no owner party is passed. Otherwise the current user,
        // within their organization, becomes the only owner.
        var caseOwner = agendaCaseHandler.ReadWithoutNodeAccessChecks(caseNodeId, false).AccessInherit
            ? new List<EsdhParty>()
            : new List<EsdhParty>
            {
                EsdhPartyHandler.GetUserAsEsdhParty(CurrentUserInfo.OrganizationId, CurrentUserInformation.CurrentUserId, CurrentUserInfo)
            };

        var dossier = dossierHandler.CreateDossierWithCaseAndAttachedDocuments(dossierTitle, validFilenames, files, caseNodeId, "Creating dossier for Agenda pdf",
            caseOwner, participants, new List<EsdhParty>(), stakeholders, out documentNodeIds);

        //Add dossier to inbox (so the user will find it)
        dossierLocationService.AddDossierToInbox(dossier.NodeId, CurrentUserInformation.CurrentUserId, null);

        //Add dossier to collection bin
        if (CurrentUserInfo.OrganizationId.HasValue)
            dossierLocationService.AddDossierToArchive(dossier.NodeId, CurrentUserInfo.OrganizationId.Value);

        meetingDossierId = null;

        if (bucketToAddDossierTo.HasValue)
        {
            // A bucket requires the current user to have a selected membership; if
            // SelectedMembershipId is null, .Value throws InvalidOperationException.
            var meetingDossier = new MeetingDossier
            {
                AddedByMembershipId = CurrentUserInfo.SelectedMembershipId!.Value,
                DossierId = dossier.NodeId, 
                MeetingDossierBucketId = bucketToAddDossierTo.Value,
                AddingComment = addingComment
            };
            var meetingDossierBucketHandler = new MeetingDossiersBucketHandler();

            // A ValidationException from the bucket add is caught. meetingDossierId then stays
            // null, while the dossier and its inbox and archive placements remain.
            try
            {
                meetingDossierId = meetingDossierBucketHandler.AddMeetingDossiersToBucket(new List<MeetingDossier> { meetingDossier }, bucketToAddDossierTo.Value, false, false)
                    .FirstOrDefault();
            }
            catch (ErrorHandling.ValidationException) { }
        }

        // The return value is the dossier node id, not the meeting dossier id that the out
        // parameter reports.
        return dossier.NodeId;
    }
}
