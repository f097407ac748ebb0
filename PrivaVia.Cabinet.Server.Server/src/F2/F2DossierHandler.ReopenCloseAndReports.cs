/*
 * Closes and reopens dossiers, builds related-dossier lists, gathers last-updated times and
 * produces PDF reports. Each status change first checks for edit locks on the dossier's document
 * lock key, then checks status and permission rules, then saves the dossier with Update. The
 * closing methods also mark the dossier as read for its access-type party, and the user-facing
 * variants end by calling HandleUserInteraction. Related-dossier rows all go into one shared
 * result list, in a fixed group order. Report methods write a front page and optional per-dossier
 * PDFs to temp files, concatenate them, return the bytes and delete the temp files afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.ErrorHandling;
using PrivaVia.Database.Generic;
using System.Data.SqlClient;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.Interfaces;
using PrivaVia.Product.F2.Common.UserInteraction;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.OldRequisitions;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules;
using PrivaVia.PdfSharp.Wrapping;
using Locations = PrivaVia.Product.F2.Common.DossierLocation.Locations;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// The business-logic controller for the object type 'Dossier'. 
    /// It controls the object in a data-model independent way.
    /// </summary>
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        /// <summary>
        /// Adds the rows for one related dossier to result. If the dossier has document editors and
        /// includeIfDossierHasEditLock is false, nothing is added at all. Otherwise the dossier row
        /// itself is added only if it is open (or includeClosed is set) and either
        /// includeAllReadAccessDossiers is set or its status is editable. Receiver-registration and
        /// personal-control rows are added separately and skip those status filters. For example, a
        /// closed dossier with includeClosed false still gets its receiver-registration rows when
        /// includeReceiverRegistrations is true.
        /// </summary>
        private void CreateFullRelatedDossierInfo(F2Dossier dossier, RelatedDossierType type, bool includeClosed, bool includeReceiverRegistrations, bool includePersonalControl, bool includeAllReadAccessDossiers, bool includeIfDossierHasEditLock, List<RelatedDossierInfo> result)
        {
            // Asking for editors costs a service call, so that call is skipped whenever locked
            // dossiers are included anyway.
            if (includeIfDossierHasEditLock || !DocumentEditorsService.GetDossiersEditors(dossier.NodeId).Any())
            {
                var controller = new ServerDossierBusinessLogic(dossier);

                // Add dossier?
                if (includeClosed || !(dossier.Status == DossierStatusTypes.Closed))
                {
                    //includeAllReadAccessDossiers gets all dossiers for use in search-hit, otherwise only editable dossiers are fetched
                    if (includeAllReadAccessDossiers || controller.CanEditStatus())
                    {
                        result.Add(CreateRelatedDossierInfo(dossier, type, RelatedDossierLineType.Dossier));
                    }
                }

                // This step sits outside the closed and editable checks above, so controls of a
                // dossier that is not listed can still appear.
                if (includePersonalControl || includeReceiverRegistrations)
                    CreateReceiverRegistrationAndPersonalControlRelatedDossierInfo(dossier, type, includeReceiverRegistrations, includePersonalControl, result);
            }
        }

        /// <summary>
        /// Builds the list in a fixed order: given dossier, reply parents, reply children, attached
        /// dossiers, then dossier attachments. Callers that show the list rely on this grouping.
        /// </summary>
        private List<RelatedDossierInfo> CreateRelatedDossierInfo(F2Dossier givenDossier, List<F2Dossier> correspondanceBeforeDossier, List<F2Dossier> correspondanceAfterDossier, List<F2Dossier> attachedDossiers, List<F2Dossier> dossierAttachments, bool includeClosed, bool includeGivenDossier, bool includeGivenControlsOnly, bool includeReceiverRegistrations, bool includePersonalControl, bool includeAllReadAccessDossiers, bool includeIfDossierHasEditLock)
        {
            var result = new List<RelatedDossierInfo>();

            // includeGivenControlsOnly adds the given dossier's receiver registrations and
            // personal controls without adding a row for the dossier itself.
            if (includeGivenDossier || includeGivenControlsOnly)
            {
                // The given dossier is only filtered by the edit lock. Unlike the related
                // dossiers, it is not checked for closed status or for status edit rights.
                if (includeIfDossierHasEditLock || !DocumentEditorsService.GetDossiersEditors(givenDossier.NodeId).Any())
                {
                    // Add given dossier?
                    if (includeGivenDossier)
                        result.Add(CreateRelatedDossierInfo(givenDossier, RelatedDossierType.GivenDossier, RelatedDossierLineType.Dossier));
                    if (includePersonalControl || includeReceiverRegistrations)
                        CreateReceiverRegistrationAndPersonalControlRelatedDossierInfo(givenDossier, RelatedDossierType.GivenDossier, includeReceiverRegistrations, includePersonalControl, result);
                }
            }

            // Add Dossiers that are correspondance before the given dossier.
            foreach (var correspondanceBefore in correspondanceBeforeDossier)
            {
                // Every related group goes through the same filter, and only the relation type
                // differs.
                CreateFullRelatedDossierInfo(correspondanceBefore, RelatedDossierType.ReplyParent, includeClosed, includeReceiverRegistrations, includePersonalControl, includeAllReadAccessDossiers, includeIfDossierHasEditLock, result);
            }

            // Add Dossiers that are correspondance after the given dossier.
            foreach (var correspondanceAfter in correspondanceAfterDossier)
            {
                CreateFullRelatedDossierInfo(correspondanceAfter, RelatedDossierType.ReplyChild, includeClosed, includeReceiverRegistrations, includePersonalControl, includeAllReadAccessDossiers, includeIfDossierHasEditLock, result);
            }

            // Add Dossiers that is linked to the given dossier.
            foreach (var attachedDossier in attachedDossiers)
            {
                CreateFullRelatedDossierInfo(attachedDossier, RelatedDossierType.AttachedDossier, includeClosed, includeReceiverRegistrations, includePersonalControl, includeAllReadAccessDossiers, includeIfDossierHasEditLock, result);
            }

            // Add Dossiers that are attached to the given dossier.
            foreach (var dossierAttachment in dossierAttachments)
            {
                CreateFullRelatedDossierInfo(dossierAttachment, RelatedDossierType.DossierAttached, includeClosed, includeReceiverRegistrations, includePersonalControl, includeAllReadAccessDossiers, includeIfDossierHasEditLock, result);
            }
            // An empty list is returned when no flag and no related list adds anything.
            return result;
        }

        /// <summary>
        /// Sets a dossier back to InProgress. The checks run in a fixed order, and each one throws
        /// ValidationException: any document lock, then already in progress, then status not
        /// editable, then no write access. Only after all of them pass is the dossier saved and the
        /// user interaction handled.
        /// </summary>
        public void ReopenDossier(long dossierNodeId, UserInteractionArgs userInteractionArgs)
        {
            var lockedList = DocumentEditorsHandler.GetAllDocumentEditors(NodeBase.DocumentLockKey(dossierNodeId), CurrentUserInfo);
            // The dossier is read before the lock test so that the lock message can include its
            // title.
            var dossier = Read(dossierNodeId, true);

            if (lockedList.Count > 0)
            {
                // Only the first lock holder is named in the message, even when several editors
                // hold the lock.
                throw new ValidationException(_("The dossier '{0}' cannot be closed because it has been locked by {1} at {2}.", dossier.Title, lockedList[0].UserName, lockedList[0].StartTime.ToDefaultDateTimeString()));
            }

            if (dossier.Status == DossierStatusTypes.InProgress)
            {
                throw new ValidationException("Dossier is already in progress");
            }

            if (!new ServerDossierBusinessLogic(dossier).CanEditStatus())
            {
                throw new ValidationException("The dossier's status cannot be changed");
            }

            if (!dossier.WriteAccessToDossier)
            {
                throw new ValidationException(DossierErrorReason.NoWriteAccess, _("No permission to Update Dossier {0}, staffid: {1}", dossier.Name, CurrentUserInfo.StaffId));
            }

            dossier.Status = DossierStatusTypes.InProgress;

            // Update persists the status change, and it has to run before HandleUserInteraction so
            // that the interaction sees the reopened dossier.
            Update(dossier);

            HandleUserInteraction(dossier, userInteractionArgs);
        }

        /// <summary>
        /// Closes an already loaded dossier. This overload does not check status edit rights and
        /// does not run user interaction. It refuses dossiers that are locked or have unseen
        /// endorsements, then saves, marks the dossier read and, on request, completes its old
        /// requisition.
        /// </summary>
        public void CloseDossier(F2Dossier dossier, bool completeOldRequisitions = false)
        {
            var lockedList = DocumentEditorsHandler.GetDocumentEditors(NodeBase.DocumentLockKey(dossier.NodeId), CurrentUserInfo);

            if (lockedList.Count > 0)
            {
                throw new ValidationException(_("The dossier '{0}' cannot be closed because it has been locked by {1} at {2}.", dossier.Title, lockedList[0].UserName, lockedList[0].StartTime.ToDefaultDateTimeString()));
            }

            if (dossier.HasUnseenEndorsements)
                throw new ValidationException(_("The dossier '{0}' (with id nr {1}) wasn't closed because it has an unseen endorsement.", dossier.Title, dossier.DocumentNumber));

            // The status is set only after both guards have passed, so a rejected close leaves the
            // in-memory dossier unchanged.
            dossier.Status = DossierStatusTypes.Closed;

            Update(dossier);

            EsdhPartyHandler.SetDossierRead(dossier, PartyType.DossierAccessTypeRepresentation, CurrentUserInfo);

            // The requisition is completed only after the close is saved, so a failing Update
            // leaves the requisition open.
            if (completeOldRequisitions)
                CompleteOldRequisitionIfAny(dossier.NodeId);
        }

        /// <summary>
        /// Marks the dossier's old requisition as completed. It does nothing when there is no
        /// requisition or when IsCompleted is already true.
        /// </summary>
        public void CompleteOldRequisitionIfAny(long dossierNodeId)
        {
            var reqHandler = new OldRequisitionHandler();
            var existingOldReq = reqHandler.GetOldRequisitionForDossier(dossierNodeId);

            if (existingOldReq != null && existingOldReq.IsCompleted != true)
            {
                existingOldReq.IsCompleted = true;
                // The LastUpdated value that was read is passed back together with the changed
                // record.
                reqHandler.UpdateOldRequisition(existingOldReq, existingOldReq.LastUpdated);
            }
        }

        /// <summary>
        /// Closes a dossier by id for a user action. The checks run in this order: dossier exists,
        /// no document lock, the responsibility filter, then the CanEditStatusWithResult outcome.
        /// When the dossier closes, HandleUserInteraction runs last.
        /// </summary>
        public void CloseDossier(long dossierNodeId, int membershipId, bool closeOnlyIfResponsible, UserInteractionArgs userInteractionArgs)
        {
            int userId = CurrentUserInformation.CurrentUserId;
            var dossier = Read(dossierNodeId, true);
            if (dossier == null)
                throw new ArgumentException(_("The dossier '{0}' wasn't found. Perhaps it was deleted or you no longer have read-access to it.", dossierNodeId));
            // The lock key is built here from "doc-" and the node id.
            var lockedList = DocumentEditorsHandler.GetDocumentEditors("doc-" + dossier.NodeId.ToString(), CurrentUserInfo);
            if (lockedList.Count > 0)
            {
                throw new AccessDeniedException(_("The dossier '{0}' cannot be updated because it has been locked by {1} at {2}.", dossier.Title,
                    lockedList[0].UserName, lockedList[0].StartTime.ToDefaultDateTimeString()), false, true);
            }
            var controller = new ServerDossierBusinessLogic(dossier);
            var canResult = controller.CanEditStatusWithResult();

            // With closeOnlyIfResponsible, a dossier that the current user is not responsible for,
            // and did not create when it has no responsible, is skipped silently. This happens
            // before the permission result is checked, so no error is raised.
            if (closeOnlyIfResponsible && !controller.IsResponsibleOrNoResponsibleAndCreatedByUser())
                return;


            if (!canResult.Can)
                throw new AccessDeniedException(_("The dossier '{0}' could not be closed because: {1}", dossier.Title, canResult.Message), false, true);

            try
            {
                // This ArgumentException is not caught by the ValidationException handler below,
                // so it reaches the caller unwrapped.
                if (dossier.HasUnseenEndorsements)
                    throw new ArgumentException(_("The dossier '{0}' wasn't closed, because it contains an unseen endorsement", dossier.Title));
                dossier.Status = DossierStatusTypes.Closed;

                Update(dossier);

                // set dossier read
                EsdhPartyHandler.SetDossierRead(dossier, PartyType.DossierAccessTypeRepresentation, CurrentUserInfo);
            }
            catch (ValidationException e)
            {
                // Validation failures from Update or SetDossierRead are rethrown with the dossier
                // title, so batch callers can tell which dossier failed.
                throw new ValidationException(_("The dossier '{0}' wasn't closed: {1}", dossier.Title, e.Message));
            }

            HandleUserInteraction(dossier, userInteractionArgs);
        }

        /// <summary>
        /// Closes one row of a related-dossier list, and the row's kind decides the action. A
        /// receiver registration is closed. A dossier row is closed exactly as in CloseDossier. A
        /// personal or unit control is moved to the archive location. A row of none of these kinds
        /// does nothing after the lock check.
        /// </summary>
        public void CloseRelatedDossier(RelatedDossierInfo relatedDossierInfo, int membershipId, bool closeOnlyIfResponsible, UserInteractionArgs userInteractionArgs)
        {
            var movedDossiers = new List<long>();
            var closedDossiers = new List<F2Dossier>();
            int userId = CurrentUserInformation.CurrentUserId;
            var dossier = Read(relatedDossierInfo.NodeId, true);
            if (dossier == null)
                throw new ArgumentException(_("The dossier '{0}' wasn't found. Perhaps it was deleted or you no longer have read-access to it.", relatedDossierInfo.NodeId));
            var lockedList = DocumentEditorsHandler.GetDocumentEditors("doc-" + dossier.NodeId.ToString(), CurrentUserInfo);
            if (lockedList.Count > 0)
            {
                throw new AccessDeniedException(_("The dossier '{0}' cannot be updated because it has been locked by {1} at {2}.", dossier.Title,
                    lockedList[0].UserName, lockedList[0].StartTime.ToDefaultDateTimeString()), false, true);
            }

            // IsReceiverReg is tested first, so a row that has this flag never reaches the dossier
            // or control branches.
            if (relatedDossierInfo.IsReceiverReg)
            {
                EsdhParty receiverReg = null;
                // Without a NodePartyId there is no registration to look up, and the row ends in
                // the not-found error below.
                if (relatedDossierInfo.NodePartyId.HasValue)
                    receiverReg = EsdhPartyHandler.GetReceiverRegistration(relatedDossierInfo.NodeId, relatedDossierInfo.NodePartyId.Value, CurrentUserInfo);
                if (receiverReg == null)
                    throw new AccessDeniedException(_("The dossier '{0}' receiver registration could not be closed because is does not exist or you do not have access to it", dossier.Title), false, true);
                // DocId is compared with the current user id. A registration held by someone else
                // is either skipped, under closeOnlyIfResponsible, or first redistributed to the
                // user of membershipId and then closed.
                if (receiverReg.DocId != userId)
                {
                    if (closeOnlyIfResponsible)
                        return;
                    var user = EsdhPartyHandler.GetUserByMembershipId(membershipId, CurrentUserInfo, true);
                    // The registration returned by the redistribution replaces the old one,
                    // because its Id is the one that gets closed next.
                    receiverReg = EsdhPartyHandler.DistributeReceiverRegistration(receiverReg, user, membershipId, CurrentUserInfo);
                }
                EsdhPartyHandler.CloseReceiverRegistration(dossier, receiverReg.Id.Value, CurrentUserInfo);
                closedDossiers.Add(dossier);
            }
            else if (relatedDossierInfo.IsDossier)
            {
                var controller = new ServerDossierBusinessLogic(dossier);
                var canResult = controller.CanEditStatusWithResult();

                // As in CloseDossier, the responsibility filter returns before the permission
                // result can throw.
                if (closeOnlyIfResponsible && !controller.IsResponsibleOrNoResponsibleAndCreatedByUser())
                    return;

                if (!canResult.Can)
                    throw new AccessDeniedException(_("The dossier '{0}' could not be closed because: {1}", dossier.Title, canResult.Message), false, true);

                try
                {
                    if (dossier.HasUnseenEndorsements)
                        throw new ArgumentException(_("The dossier '{0}' wasn't closed, because it contains an unseen endorsement", dossier.Title));
                    
                    dossier.Status = DossierStatusTypes.Closed;

                    Update(dossier);
                    // set dossier read
                    EsdhPartyHandler.SetDossierRead(dossier, PartyType.DossierAccessTypeRepresentation, CurrentUserInfo);
                    closedDossiers.Add(dossier);
                }
                catch (ValidationException e)
                {
                    throw new ValidationException(_("The dossier '{0}' wasn't closed: {1}", dossier.Title, e.Message));
                }

                // User interaction runs only for dossier rows. Registration closes and control
                // moves skip it.
                HandleUserInteraction(dossier, userInteractionArgs);
            }
            else if (relatedDossierInfo.IsPersonalControl || relatedDossierInfo.IsUnitControl)
            {
                // Moving the control to Locations.Archive is how it is closed. IsUnitControl and
                // UnitDocId decide whether the unit's control is moved or the user's own.
                new DossierLocationService().MoveDossier(dossier.NodeId, Locations.Archive, relatedDossierInfo.IsUnitControl, relatedDossierInfo.UnitDocId);
                movedDossiers.Add(relatedDossierInfo.NodeId);
            }
        }

        /// <summary>
        /// Reassign dossier links to new case
        /// </summary>
        public void RejournalizeRelatedDossiers(List<RelatedDossierInfo> selectedForRejournalizing, long newCaseNodeId, EsdhUserInfo userInfo)
        {
            // Only dossier rows are relinked to the new case. Receiver registrations and control
            // rows in the selection are ignored.
            foreach (var relDoss in selectedForRejournalizing)
            {
                if (relDoss.IsDossier)
                {
                    // SkipAll runs the link without any user prompts, which lets the whole
                    // selection be processed in one pass.
                    LinkCaseToDossier(new LinkCaseToDossierDTO(relDoss.NodeId, "", -1), newCaseNodeId, null, userInfo, UserInteractionArgs.SkipAll);
                }
            }
        }

        /// <summary>
        /// Reads the dossier's last update time, the id of the last updater and the parent node id
        /// from the first matching non-deleted row. Returns null when the dossier is missing or
        /// deleted.
        /// </summary>
        public F2Dossier.LastUpdatedByInfo GetLastUpdated(long dossierNodeId)
        {
            // The row limit is Int32.MaxValue, but the node id filter matches at most the one
            // dossier.
            var rows = dossierHandler.ReadDataRows(
                "node.deleted is null" +
                "\n AND node.Id = @nodeId",
                new Dictionary<string, object> { { "@nodeId", dossierNodeId } }, Int32.MaxValue, null,
                "EsdhDossierBase.LastUpdated, EsdhDossierBase.lastUpdatedBy, Node.parentId"

                );

            if (rows == null || !(rows.Count > 0))
                return null;

            return new F2Dossier.LastUpdatedByInfo()
            {
                DossierLastUpdated = (DateTime)rows[0]["lastUpdated"],
                LastUpdateById = (int?)rows[0]["lastUpdatedBy"],
                ParentId = (long?)rows[0]["parentId"]
            };
        }

        /// <summary>
        /// Fills in the filing date and filer name of the dossier's journalized document. It
        /// searches for active, non-deleted documents of journalized type whose node's parent is
        /// the dossier.
        /// </summary>
        public void SetDossierDocumentLastUpdated(long dossierNodeId, F2Dossier.LastUpdatedInfo lastupdatedInfo)
        {

            // The enum value is inserted as an integer constant, and the dossier id goes in as a
            // SQL parameter. The filer name comes from a subquery on employees matched by staff
            // id.
            var sqlDossierDocuments = $@"select FiledDate,(select name from employees where staffid=documents.filedBy) FiledByName from documents 
                       where nodeid in (select id from node where parentid=@dossierNodeId)
                         and active=1 and deleted is null and f2documentType = { (int)F2DocumentType.Journalized }";
            var db = new DBHandler();
            var cmd = db.BuildCommand(sqlDossierDocuments);
            cmd.Parameters.AddWithValue("@dossierNodeId", dossierNodeId);
            var dtable = db.SqlQuery(cmd).Tables[0];

            // The fields are set only when exactly one document matches. With zero or several
            // matches, lastupdatedInfo keeps its earlier values.
            if (dtable.Rows.Count == 1)
            {
                lastupdatedInfo.DossierDocumentLastUpdated = (DateTime)dtable.Rows[0]["FiledDate"];
                lastupdatedInfo.DossierDocumentLastUpdatedBy = (string)dtable.Rows[0]["FiledByName"];
            }



        }

        /// <summary>
        /// Combines several change times into one result: the dossier row, the case fields of its
        /// parent node, the journalized document and the last-modified record.
        /// </summary>
        public F2Dossier.LastUpdatedInfo GetLastUpdatedInfo(long dossierNodeId)
        {
            var lastupdatedInfo = new F2Dossier.LastUpdatedInfo();
            var dossLastUpd = GetLastUpdated(dossierNodeId);
            // When GetLastUpdated returns null, the dossier and case fields stay at their
            // defaults, but the document and last-modified values are still filled in.
            if (dossLastUpd != null)
            {
                lastupdatedInfo.DossierLastUpdated = dossLastUpd.DossierLastUpdated;
                // The parent node is the case. Its change info is requested with the key
                // "Dossier", and a dossier without a parent gets null here.
                lastupdatedInfo.DossierRelevantCaseFieldsLastUpdated = dossLastUpd.ParentId != null ? new NodeChangedHandler().GetLastChangedInfo(dossLastUpd.ParentId.Value, "Dossier") : null;
            }
            SetDossierDocumentLastUpdated(dossierNodeId, lastupdatedInfo);

            lastupdatedInfo.DossierLastModified = new DossierLastModifiedHandler().GetLastModified(dossierNodeId);
            return lastupdatedInfo;
        }

        /// <summary>
        /// Maps a standard search to a user or unit id and a location. For example, InboxForMyUnit uses
        /// orgId, or the current user's organization when orgId is null, together with
        /// PersonalInreg. Searches outside these six values return an empty DossierListUpdatedTime.
        /// </summary>
        public DossierListUpdatedTime GetDossierListLastUpdated(StandardSearch standardSearch, int? orgId)
        {
            var listUpdatedTime = new DossierListUpdatedTime();
            // For unit searches userId holds a unit id, so one variable drives the location lookup
            // for both users and units.
            int? userId = null;
            Locations? location = null;
            if (standardSearch == StandardSearch.InboxForMe
                || standardSearch == StandardSearch.InProgressForMe
                || standardSearch == StandardSearch.MyAccess)
                userId = CurrentUserInformation.CurrentUserId;
            if (standardSearch == StandardSearch.InboxForMyUnit
                || standardSearch == StandardSearch.InProgressForMyUnit
                || standardSearch == StandardSearch.UnitAccess)
                userId = orgId ?? CurrentUserInfo.OrganizationId.Value;
            // For example, InProgressForMe gives the current user id together with the Archive
            // location, because in-progress dossiers live in the archive location.
            if (standardSearch == StandardSearch.InProgressForMe
                || standardSearch == StandardSearch.InProgressForMyUnit)
                location = Locations.Archive;
            if (standardSearch == StandardSearch.InboxForMe
                || standardSearch == StandardSearch.InboxForMyUnit)
                location = Locations.Inbox;
            // The two access searches use the same Inbox location as the inbox searches.
            if (standardSearch == StandardSearch.MyAccess
                || standardSearch == StandardSearch.UnitAccess)
                location = Locations.Inbox;
            // Any other search leaves one of the two values unset and returns the time object with
            // nothing filled in.
            if (!userId.HasValue || !location.HasValue)
                return listUpdatedTime;
            listUpdatedTime.UpdatedTime = new DossierLocationHandler().GetDossierLocationsUpdated(userId.Value, location.Value);
            // Only MyAccess also reports when mail was last imported for the user.
            if (standardSearch == StandardSearch.MyAccess)
            {
                listUpdatedTime.LastSyncronizedWithMailServer = new MailHandler().GetLastImportedMailsTime(userId.Value);
            }
            return listUpdatedTime;
        }

        /// <summary>
        /// Builds a report PDF and stores it as the only document of a new dossier. The PDF is
        /// built first, so a failed build creates no empty dossier.
        /// </summary>
        public F2Dossier CreateReportDossier(List<long> dossierNodes, List<DossierPdfDocumentInfoDTO> documentsInfo, bool includeContent)
        {

            var pdfFile = CreateReportPdf(dossierNodes, documentsInfo, includeContent);

            var newDossierNodeId = CreateNewEmptyDossier(_("ReportDossier"));

            // Create a name for this pdf document
            var newDocument = new Document();
            newDocument.Name = _("ReportPdf");
            newDocument.FileExtension = ".pdf";
            newDocument.AuthorDate = DateTime.Now;
            newDocument.AuthorTxt = CurrentUserInfo.Username;
            // An MD5 hash of the PDF bytes is passed to CreateDocument together with the content.
            string documentMd5 = Document.ContentMd5(pdfFile);

            DocHandler.CreateDocument(newDocument, pdfFile, documentMd5, newDossierNodeId, CurrentUserInfo, false, 0, true, false);

            // The new dossier is read again so that the caller gets it with the document attached.
            return Read(newDossierNodeId, false);

        }

        /// <summary>
        /// Builds the report PDF and stores the bytes as a temporary document. Returns that
        /// document's Guid instead of creating a dossier.
        /// </summary>
        public Guid CreateReportPDF(CreateReportPdfArgs args)
        {
            var fakeDocument = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId);
            fakeDocument.Name = fakeDocument.Title = args.Filename;
            fakeDocument.FileExtension = ".pdf";
            fakeDocument.F2DocumentType = F2DocumentType.Other;
            var pdfFile = CreateReportPdf(args.DossierNodes, args.DocumentsInfo, args.IncludeContent);
            return TempDocumentsHandler.CreateTempDocument(pdfFile);
        }

        /// <summary>
        /// Returns the report as bytes: a front page listing the readable dossiers, followed in
        /// input order by one PDF per dossier when includeContent is set. All intermediate files go
        /// to the temp folder under random names.
        /// </summary>
        public byte[] CreateReportPdf(List<long> dossierNodes, List<DossierPdfDocumentInfoDTO> documentsInfo, bool includeContent)
        {
            var f2HtmlTemplateHandler = new F2HtmlTemplateHandler(this);
            var fileList = new List<string>();
            string frontpagePdfFilePath;
            var outputFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");

            byte[] outputFileBinaries = null;

            try
            {
                var dossiers = new List<F2Dossier>();
                foreach (var dossierNodeId in dossierNodes)
                {
                    F2Dossier dossier = Read(dossierNodeId, false);
                    // Ids that Read returns null for are left out of the front page and out of the
                    // content alike.
                    if (dossier != null)
                        dossiers.Add(dossier);
                }
                frontpagePdfFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
                f2HtmlTemplateHandler.BuildReportPdfFrontPage(frontpagePdfFilePath, dossiers, documentsInfo);

                fileList.Add(frontpagePdfFilePath);

                if (includeContent)
                {
                    foreach (var dossier in dossiers)
                    {
                        // Each dossier PDF includes a metadata page and is built with the report
                        // builder, and its file path is collected for concatenation and for
                        // cleanup.
                        var file = f2HtmlTemplateHandler.WriteDossierPdfToFile(dossier.NodeId, f2HtmlTemplateHandler.BuildPdfForUseInReport, documentsInfo, includeMetaDataPage: true);

                        fileList.Add(file.FullName);
                    }
                }

                // The engine used for concatenation depends on the UsePdfSharpToConcatenateFiles
                // setting of this handler.
                PdfEngine engine = this.UsePdfSharpToConcatenateFiles ? PdfEngine.PdfSharp : PdfEngine.AxPdf;
                PdfHandlerFactory
                    .GetConcatenator(engine)
                    .ConcatenatePDFFiles(fileList, outputFile);

                // The whole output is read into memory before the finally block deletes the file.
                outputFileBinaries = File.ReadAllBytes(outputFile);

            }
            finally
            {
                // Each temp file is deleted on its own, and a failure is swallowed so that the
                // other files are still removed and the original exception is not hidden.
                foreach (var file in fileList)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                    }
                }
                // File.Delete does not throw when the file is absent, so this also works when
                // concatenation failed before the output was written.
                File.Delete(outputFile);
            }

            return outputFileBinaries;
        }
    }
}
