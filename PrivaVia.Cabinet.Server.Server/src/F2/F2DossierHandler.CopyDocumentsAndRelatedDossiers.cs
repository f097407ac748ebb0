/*
 * Copies documents into a target dossier and builds the list of dossiers related to a given
 * dossier through mail conversations and attachment links. A copy first validates the target and
 * reads the source. Depending on the document type, it then either renders a PDF onto the target
 * node or does a plain node copy, and in the plain case strips mail content headers. The
 * related-dossier lookup reads the dossier and loads attached and attaching dossiers through SQL.
 * It then walks reply and forward links backwards and forwards recursively, drops binned dossiers
 * and turns the result into RelatedDossierInfo lines. Dossiers the current user may not read are
 * skipped rather than failing the request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using System.Diagnostics;
using PrivaVia.DBAppSettings;
using PrivaVia.ErrorHandling;
using PrivaVia.Database;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        #region CopyDocument

        /// <summary>
        /// Copies each listed document into the target dossier and returns the non-null copies in
        /// input order. The target is validated once up front, so an empty id list yields an empty
        /// result after that check. PDF, receipt and export XML documents are recreated through
        /// CreatePdfOfDocumentOnNode with the F2 template directory. Every other type goes through
        /// the plain copy path at the configured default insert position.
        /// </summary>
        public List<Product.F2.Common.Document> CopyDocuments(List<long> docNodeIds, long targetDossierNodeId, bool docIsTemplate)
        {
            ValidateCopyDocument(targetDossierNodeId);

            var copiedDocuments = new List<Product.F2.Common.Document>();

            foreach (var docNodeId in docNodeIds)
            {
                var sourceDocument = DocHandler.GetDocumentInfo(docNodeId, -1, CurrentUserInfo);
                var isPdfOrXml =
                    (sourceDocument.F2DocumentType == F2DocumentType.PdfDocument ||
                    sourceDocument.F2DocumentType == F2DocumentType.RecieptDocument ||
                    sourceDocument.F2DocumentType == F2DocumentType.ExportXmlDocument);

                Product.F2.Common.Document copiedDoc;

                if (isPdfOrXml)
                {
                    var copyId = DocHandler.CreatePdfOfDocumentOnNode(sourceDocument, targetDossierNodeId, CurrentUserInfo, true, F2HtmlTemplateHandler.F2TemplateDir);
                    copiedDoc = DocHandler.GetDocumentInfo(copyId, 0, CurrentUserInfo);
                }
                else
                {
                    // Calls the unvalidated variant directly because the target was already
                    // checked above, so validation is not repeated per document. The insert
                    // position comes from DocHandlerAppSettings rather than the Top default used
                    // by CopyDocument.
                    copiedDoc = CopyDocumentUnprotected(docNodeId, targetDossierNodeId, docIsTemplate, DocHandlerAppSettings.InsertDocumentDefaultDisplayType);
                }

                // A null from either branch is dropped silently, so the result can be shorter than
                // docNodeIds and its positions need not match the input ids.
                if (copiedDoc != null)
                {
                    copiedDocuments.Add(copiedDoc);
                }
            }

            return copiedDocuments;
        }

        /// <summary>
        /// Single-document entry point: validates the target dossier, then delegates to the
        /// unvalidated copy, inserting at the top unless another position is given.
        /// </summary>
        public Product.F2.Common.Document CopyDocument(long docNodeId, long targetDossierNodeId, bool docIsTemplate, NodeHandler.DocumentInsertPosition documentInsertPosition = NodeHandler.DocumentInsertPosition.Top)
        {
            ValidateCopyDocument(targetDossierNodeId);

            return CopyDocumentUnprotected(docNodeId, targetDossierNodeId, docIsTemplate, documentInsertPosition);
        }

        /// <summary>
        /// Performs the copy without calling ValidateCopyDocument, so every caller must validate
        /// the target first, as CopyDocument and CopyDocuments do. The returned document is always
        /// re-read from the new node id, never the in-memory source object.
        /// </summary>
        private Product.F2.Common.Document CopyDocumentUnprotected(long docNodeId, long targetDossierNodeId, bool docIsTemplate, NodeHandler.DocumentInsertPosition documentInsertPosition = NodeHandler.DocumentInsertPosition.Top)
        {
            var document = DocHandler.GetDocumentInfo(docNodeId, -1, CurrentUserInfo);
            // The cleaned name is written onto the fetched source object, and that object is what
            // CopyDocumentToNodeInternal receives, so the copy carries the cleaned name.
            document.Name = DocHandler.GetCleanedName(document.Name, 245);

            var copyId = DocHandler.CopyDocumentToNodeInternal(document, targetDossierNodeId, true, CurrentUserInfo, documentInsertPosition);
            var copiedDoc = DocHandler.GetDocumentInfo(copyId, -1, CurrentUserInfo);

            // A copy must not keep the source's content id or content disposition. If either is
            // set, both are cleared and saved, with docIsTemplate passed through to
            // UpdateDocument.
            if (!string.IsNullOrEmpty(copiedDoc.ContentId) || !string.IsNullOrEmpty(copiedDoc.ContentDisposition))
            {
                copiedDoc.ContentDisposition = null;
                copiedDoc.ContentId = null;
                DocHandler.UpdateDocument(copiedDoc, docIsTemplate, CurrentUserInfo);

                // Re-fetch document since copiedDoc cannot be updated twice
                copiedDoc = DocHandler.GetDocumentInfo(copyId, -1, CurrentUserInfo);
            }

            return copiedDoc;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Returns node ids of active-version dossiers whose replyToDossier or forwardOfDossier
        /// points at the given dossier, i.e. the direct replies and forwards one step later in the
        /// conversation. UNION removes a dossier matching both columns, so each id appears once. No
        /// rows gives an empty list. The cast to long needs nodeId to come back as a bigint.
        /// </summary>
        private List<long> GetReplyOrForwardDossiers(long dossierNodeId)
        {
            var replyOrForwardDossiers = new List<long>();
            string query =
                @"select F2Dossier.nodeId 
                    from F2Dossier join	EsdhDossierBase on EsdhDossierBase.nodeId = F2Dossier.NodeId 
                    where	replyToDossier = @dossierNodeId and activeversion = 1
                    union
                    select F2Dossier.nodeId 
                    from F2Dossier join	EsdhDossierBase on EsdhDossierBase.nodeId = F2Dossier.NodeId 
                    where	forwardOfDossier = @dossierNodeId and activeversion = 1";
            var dbHandler = new DBHandler();
            var cmd = dbHandler.BuildCommand(query);
            cmd.Parameters.AddWithValue("@dossierNodeId", dossierNodeId);
            foreach (DataRow row in dbHandler.SqlQuery(cmd).Tables[0].Rows)
                replyOrForwardDossiers.Add((long)row["nodeId"]);
            return replyOrForwardDossiers;
        }

        /// <summary>
        /// Finds the dossiers that hold the given dossier as an attachment: each AttachedDossier
        /// node pointing at it contributes its parent node id. Rows are skipped when the attachment
        /// node, its parent or the attached dossier itself is deleted or binned, and the parent
        /// must be an active-version F2 dossier. With no DISTINCT, a parent holding several
        /// attachment nodes for this dossier appears once per node.
        /// </summary>
        private List<long> GetDossiersWhereDossierIsAttached(long dossierNodeId)
        {
            var attachedDossierIn = new List<long>();
            string query =
                @"select parentNode.id 
                    from AttachedDossier join	Node attachedDossierNode on AttachedDossier.nodeId = attachedDossierNode.id  and attachedDossierNode.Deleted is null and attachedDossierNode.BinnedBy is null
                                         join	Node parentNode on attachedDossierNode.parentid = parentNode.id and parentNode.Deleted is null and parentNode.BinnedBy is null
                                         join F2Dossier on parentNode.id = F2Dossier.nodeId  and activeversion = 1
                                         join Node selfNode on selfNode.id = attachedDossierNodeId and selfNode.deleted is null and selfNode.BinnedBy is null
                    where	attachedDossierNodeId = @attachedDossierNodeId  and activeversion = 1";
            var dbHandler = new DBHandler();
            var cmd = dbHandler.BuildCommand(query);
            cmd.Parameters.AddWithValue("@attachedDossierNodeId", dossierNodeId);
            foreach (DataRow row in dbHandler.SqlQuery(cmd).Tables[0].Rows)
            {
                attachedDossierIn.Add((long)row["id"]);
            }
            return attachedDossierIn;
        }

        /// <summary>
        /// Reverse of GetDossiersWhereDossierIsAttached: lists the attachedDossierNodeId of every
        /// live attachment node directly under the given dossier. The same deleted and binned
        /// filters apply to the attachment node, the parent and the attached dossier. Duplicate ids
        /// are possible and are removed by the caller.
        /// </summary>
        private List<long> GetDossiersAttachedtoDossier(long dossierNodeId)
        {
            var attachedDossiers = new List<long>();
            string query =
                @"select attachedDossierNodeId 
                    from AttachedDossier join	Node attachedDossierNode on AttachedDossier.nodeId = attachedDossierNode.id and attachedDossierNode.Deleted is null and attachedDossierNode.BinnedBy is null
                                         join	Node parentNode on attachedDossierNode.parentid = parentNode.id and parentNode.Deleted is null and parentNode.BinnedBy is null
                                         join F2Dossier on parentNode.id = F2Dossier.nodeId  and activeversion = 1
                                         join Node attachedNode on attachedNode.id = attachedDossierNodeId and attachedNode.deleted is null and attachedNode.BinnedBy is null 
                    where	parentNode.id=@dossierNodeId  and activeversion = 1";
            var dbHandler = new DBHandler();
            var cmd = dbHandler.BuildCommand(query);
            cmd.Parameters.AddWithValue("@dossierNodeId", dossierNodeId);
            foreach (DataRow row in dbHandler.SqlQuery(cmd).Tables[0].Rows)
                attachedDossiers.Add((long)row["attachedDossierNodeId"]);
            return attachedDossiers;
        }
        #endregion

        #region RelatedDossierInfo

        /// <summary>
        /// Loads the dossier named in the arguments and passes its flags to the full overload. If
        /// Read returns null, the result is an empty list rather than an error.
        /// </summary>
        public List<RelatedDossierInfo> GetRelatedDossierInfo(GetRelatedDossierInfoArgs args)
        {
            var dossier = Read(args.DossierNodeId, false);
            if(dossier == null) return new List<RelatedDossierInfo>();
            return GetRelatedDossierInfo(dossier, args.IncludeClosed, args.IncludeGivenDossier, args.IncludeGivenDossierControlOnly, args.IncludeReceiverRegistrations, args.IncludePersonalControl, args.IncludeAllReadAccessDossiers, args.IncludeAttached, args.IncludeIfDossierHasEditLock);
        }

        /// <summary>
        /// Walks the conversation backwards, depth first, appending each earlier dossier to result
        /// in order of distance. ReplyToDossier takes precedence when both links are set, so a
        /// forward link on the same dossier is not followed. Example: if C replies to B and B
        /// forwards A, starting from C fills result with B then A. The walk stops at an unreadable
        /// dossier, at one already collected, or on reaching the source; the last two cases log a
        /// circular correspondence warning.
        /// </summary>
        private void GetPriorConversationDossier(long sourceNodeId, F2Dossier dossier, List<F2Dossier> result)
        {
            if (dossier != null && (dossier.ReplyToDossier.HasValue || dossier.ForwardOfDossier.HasValue))
            {
                var mailNodeId = dossier.ReplyToDossier.HasValue ? dossier.ReplyToDossier.Value : dossier.ForwardOfDossier.Value;
                var document = TryGetDossierIgnoreAccessDenied(mailNodeId);
                if (document != null)
                    if (!result.Select(d => d.NodeId).Contains(document.NodeId) && document.NodeId != sourceNodeId)
                    {
                        result.Add(document);
                        GetPriorConversationDossier(sourceNodeId, document, result);
                    }
                    else
                        logger.WarnFormat("The dossier {0} with id: {1} is part of a circular mail correspondance", document.Title, document.DocumentNumber);
            }
        }

        /// <summary>
        /// Reads a dossier but turns AccessDeniedException into null, so related-dossier lookups
        /// skip dossiers the current user may not see. Other exceptions still propagate, and a null
        /// from Read is returned as is.
        /// </summary>
        private F2Dossier TryGetDossierIgnoreAccessDenied(long nodeId)
        {
            try
            {
                return Read(nodeId, false);
            }
            catch (AccessDeniedException)
            {
                return null;
            }
        }


        /// <summary>
        /// Walks the conversation forwards, depth first: the dossier is added, then each of its
        /// direct replies or forwards is followed in turn. An unreadable dossier, one already
        /// collected or the source itself ends a branch, so a cycle back to the start cannot
        /// recurse forever. Example: if B and D reply to A and C replies to B, starting at A gives
        /// A, B, C, D when the query returns B before D.
        /// </summary>
        private void GetAfterConversationDossier(long sourceNodeId, long nodeId, List<F2Dossier> result)
        {
            var document = TryGetDossierIgnoreAccessDenied(nodeId);
            if (document != null)
                if (!result.Select(d => d.NodeId).Contains(document.NodeId) && document.NodeId != sourceNodeId)
                {
                    result.Add(document);
                    foreach (var documentNodeId in GetReplyOrForwardDossiers(document.NodeId))
                    {
                        GetAfterConversationDossier(sourceNodeId, documentNodeId, result);
                    }
                }
                else
                    logger.WarnFormat("The dossier {0} with id: {1} is part of a circular mail correspondance", document.Title, document.DocumentNumber);
        }

        /// <summary>
        /// Gathers every dossier related to the given one. It passes four lists (prior, after,
        /// attached and attaching), together with the remaining include flags, to the list-taking
        /// overload of CreateRelatedDossierInfo. A null dossier gives an empty list. Attached and
        /// attaching dossiers are loaded only when includeAttachedDossiers is set; conversation
        /// dossiers are always loaded.
        /// </summary>
        public List<RelatedDossierInfo> GetRelatedDossierInfo(F2Dossier dossier, bool includeClosed, bool includeGivenDossier, bool includeGivenControlsOnly, bool includeReceiverRegistrations, bool includePersonalControl, bool includeAllReadAccessDossiers, bool includeAttachedDossiers, bool includeIfDossierHasEditLock)
        {
            if (dossier == null) return new List<RelatedDossierInfo>();
            // The stopwatch only feeds the two debug log lines. Ticks are converted to
            // milliseconds as 1000 * ticks / Frequency, so 25,000 ticks at a frequency of
            // 10,000,000 logs 2.500ms.
            var sw = new Stopwatch();
            sw.Start();
            var result = new List<RelatedDossierInfo>();

            var attachedDossiersIds = new List<long>();
            // Loading attached and dossiers where current dossier is attached
            var attachedDocuments = new List<F2Dossier>();
            var attachedInDocuments = new List<F2Dossier>();
            if (includeAttachedDossiers)
            {
                foreach (var attachedDossierNodeId in GetDossiersAttachedtoDossier(dossier.NodeId))
                {
                    var d = TryGetDossierIgnoreAccessDenied(attachedDossierNodeId);
                    // An attached dossier is kept once even if the query returned its id several
                    // times, and ids the user cannot read are dropped.
                    if (d != null && !attachedDocuments.Select(t => t.NodeId).Contains(attachedDossierNodeId))
                        attachedDocuments.Add(d);
                }

                foreach (var attachedInDossierNodeId in GetDossiersWhereDossierIsAttached(dossier.NodeId))
                {
                    if (!attachedDossiersIds.Contains(attachedInDossierNodeId)) // Ignore circular references
                    {
                        var d = TryGetDossierIgnoreAccessDenied(attachedInDossierNodeId);
                        // Same rule for dossiers holding this one as an attachment: unreadable ids
                        // are dropped and repeats from the query collapse to one entry.
                        if (d != null && !attachedInDocuments.Select(t => t.NodeId).Contains(attachedInDossierNodeId))
                            attachedInDocuments.Add(d);
                    }
                }
            }

            // Loading dossiers concerning current dossier
            var priorDocuments = new List<F2Dossier>();
            // Binned dossiers are filtered out only after the walk, so a binned dossier still
            // links the chain: if C replies to binned B, which replies to binned-free A, A is
            // still returned while B is not.
            GetPriorConversationDossier(dossier.NodeId, dossier, priorDocuments);
            // Removing binned dossiers
            priorDocuments = priorDocuments.Where(d => !d.IsBinned).ToList();

            var afterDocuments = new List<F2Dossier>();
            // Each direct reply or forward starts its own forward walk. All walks share
            // afterDocuments and pass the original dossier as the source, so a dossier reached
            // through two branches is listed once. Binned results are removed afterwards, the same
            // way as for the prior chain.
            foreach (var documentNodeId in GetReplyOrForwardDossiers(dossier.NodeId))
            {
                GetAfterConversationDossier(dossier.NodeId, documentNodeId, afterDocuments);
            }
            // Removing binned dossiers
            afterDocuments = afterDocuments.Where(d => !d.IsBinned).ToList();


            logger.DebugFormat("Executing GetRelatedDossierInfo before CreateRelatedDossierInfo; execution time: {0:0.000}ms",
                    1000.0 * sw.ElapsedTicks / Stopwatch.Frequency);

            var dossierRelatedDossierInfo = CreateRelatedDossierInfo(dossier, priorDocuments, afterDocuments, attachedDocuments, attachedInDocuments, includeClosed,
                                includeGivenDossier, includeGivenControlsOnly, includeReceiverRegistrations, includePersonalControl, includeAllReadAccessDossiers, includeIfDossierHasEditLock);

            // Both timings are measured from the same start, so the second includes the time spent
            // building the info lines.
            logger.DebugFormat("Executing GetRelatedDossierInfo; execution time: {0:0.000}ms",
                    1000.0 * sw.ElapsedTicks / Stopwatch.Frequency);

            return dossierRelatedDossierInfo;
        }

        /// <summary>
        /// Builds one related-dossier line for a dossier. When no responsible name is set, the
        /// creator's user name is shown instead. The party id slot, which receiver registration
        /// lines fill with the registration id, is null here, and the edit flag comes from
        /// dossier.CanEdit(). A null requisition result becomes an empty id list.
        /// </summary>
        private RelatedDossierInfo CreateRelatedDossierInfo(F2Dossier dossier, RelatedDossierType type, RelatedDossierLineType lineType)
        {
            var responsibleName = dossier.ResponsibleName;
            if (string.IsNullOrEmpty(responsibleName))
                responsibleName = dossier.CreatedByUserName;
            var requisitons = new RequisitionService().GetRequisitionsForDossier(dossier.NodeId, false);
            return new RelatedDossierInfo(
                    type,
                    lineType,
                    dossier.NodeId,
                    dossier.DossierDocumentId,
                    dossier.Title,
                    responsibleName,
                    dossier.SeenByResponsible,
                    null,
                    dossier.DocumentNumber,
                    dossier.SenderName,
                    dossier.ReceiverNames,
                    dossier.CCReceiverNames,
                    dossier.BCCReceiverNames,
                    dossier.ReplyToDossier,
                    dossier.ReplyToDossierNumber != null ? dossier.ReplyToDossierNumber.Value : (long?)null,
                    dossier.ForwardOfDossier,
                    dossier.ForwardOfDossierNumber != null ? dossier.ForwardOfDossierNumber.Value : (long?)null,
                    dossier.MailSendDate,
                    requisitons == null ? new List<long>() : requisitons.Select(r => r.Id).ToList(),
                    dossier.CanEdit()
                    );
        }

        /// <summary>
        /// Appends extra lines to result for the same dossier, each kind enabled by its flag: one
        /// per matching receiver registration, one for the user's own inbox or desktop location,
        /// and one per unit location. Requisitions are fetched once per call and their ids are
        /// repeated on every line. These lines pass true as the edit flag instead of calling
        /// CanEdit.
        /// </summary>
        private void CreateReceiverRegistrationAndPersonalControlRelatedDossierInfo(F2Dossier dossier, RelatedDossierType type, bool includeReceiverRegistrations, bool includePersonalControl, List<RelatedDossierInfo> result)
        {
            var userId = CurrentUserInformation.CurrentUserId ;
            var dossierLocationService = new DossierLocationService();
            var requisitons = new RequisitionService().GetRequisitionsForDossier(dossier.NodeId, false);

            if (includeReceiverRegistrations)
            {
                // Only registrations addressed to the current user or to the user's organization,
                // and not closed, produce a line. Any other registration is skipped without a
                // line.
                var registrations = EsdhPartyHandler.GetReceiverRegistrations(dossier.NodeId, CurrentUserInfo);
                foreach (var registration in registrations)
                {
                    //technically the second part of this check should not be necessary as the DossiersDao.GetRelatedDossierNodes
                    //should only fetch those dossiers this user can read - however, this has also been tested working living, but I don't want to leave
                    //a security gap here at the moment as I am unsure if the GetRelatedDossierNodes results are guaranteed to only return
                    //dossiers that has not been closed
                    if ((registration.DocId == userId || registration.DocId == CurrentUserInfo.OrganizationId.Value) &&
                        registration.Status != DossierStatusTypes.Closed)
                    {
                        // A registration whose read flag is null counts as unread.
                        var dossierRead = registration.DossierRead != null && registration.DossierRead.Value;
                        var name = "";
                        if (registration.DocId == userId || registration.DocId == CurrentUserInfo.OrganizationId.Value)
                            name = registration.Name;


                        // The line is typed ReceiverRegistration and carries the registration's
                        // name in the responsible slot, its read state in the seen slot and its id
                        // as the party id.
                        result.Add(new RelatedDossierInfo(
                            type,
                            RelatedDossierLineType.ReceiverRegistration,
                            dossier.NodeId,
                            dossier.DossierDocumentId,
                            dossier.Title,
                            name,
                            dossierRead,
                            registration.Id, // Send the partyId
                            dossier.DocumentNumber,
                            dossier.SenderName,
                            dossier.ReceiverNames,
                            dossier.CCReceiverNames,
                            dossier.BCCReceiverNames,
                            dossier.ReplyToDossier,
                            dossier.ReplyToDossierNumber != null ? dossier.ReplyToDossierNumber.Value : (long?)null,
                            dossier.ForwardOfDossier,
                            dossier.ForwardOfDossierNumber != null ? dossier.ForwardOfDossierNumber.Value : (long?)null,
                            dossier.MailSendDate,
                            requisitons == null ? new List<long>() : requisitons.Select(r => r.Id).ToList(),
                            true
                        ));
                    }
                }
            }

            if (includePersonalControl)
            {
                var userDossierLocation = dossierLocationService.GetMyUserDossierLocation(dossier.NodeId, false);
                // The user's own control line is added only when a location exists and the dossier
                // sits in the inbox or on the desktop. Sender and receiver fields are null on this
                // kind of line, and the current user id fills the party slot.
                if (userDossierLocation != null && (userDossierLocation.DossierInInbox || userDossierLocation.DossierOnDesktop))
                {
                    result.Add(new RelatedDossierInfo(
                            type,
                            RelatedDossierLineType.PersonalControl,
                            dossier.NodeId,
                            dossier.DossierDocumentId,
                            dossier.Title,
                            dossier.ResponsibleName,
                            dossier.SeenByResponsible,
                            userId,
                            dossier.DocumentNumber,
                            null,
                            null,
                            null,
                            null,
                            dossier.ReplyToDossier,
                            dossier.ReplyToDossierNumber != null ? dossier.ReplyToDossierNumber.Value : (long?)null,
                            dossier.ForwardOfDossier,
                            dossier.ForwardOfDossierNumber != null ? dossier.ForwardOfDossierNumber.Value : (long?)null,
                            dossier.MailSendDate,
                            requisitons == null ? new List<long>() : requisitons.Select(r => r.Id).ToList(),
                            true
                        ));
                }

                // Each unit location in the inbox or on the desktop adds a UnitsPersonalControl
                // line, still with the current user id in the party slot, plus the unit's name and
                // DocId at the end. Null entries in the returned collection are skipped.
                var personalUnitInfos = dossierLocationService.GetMyUnitsUserDossierLocations(dossier.NodeId);
                foreach (var myUnitsUserDossierLocation in personalUnitInfos)
                {
                    if (myUnitsUserDossierLocation != null && (myUnitsUserDossierLocation.DossierInInbox || myUnitsUserDossierLocation.DossierOnDesktop))
                    {
                        result.Add(new RelatedDossierInfo(
                            type,
                            RelatedDossierLineType.UnitsPersonalControl,
                            dossier.NodeId,
                            dossier.DossierDocumentId,
                            dossier.Title,
                            dossier.ResponsibleName,
                            dossier.SeenByResponsible,
                            userId,
                            dossier.DocumentNumber,
                            null,
                            null,
                            null,
                            null,
                            dossier.ReplyToDossier,
                            dossier.ReplyToDossierNumber != null ? dossier.ReplyToDossierNumber.Value : (long?)null,
                            dossier.ForwardOfDossier,
                            dossier.ForwardOfDossierNumber != null ? dossier.ForwardOfDossierNumber.Value : (long?)null,
                            dossier.MailSendDate,
                            requisitons == null ? new List<long>() : requisitons.Select(r => r.Id).ToList(),
                            true,
                            myUnitsUserDossierLocation.Name,
                            myUnitsUserDossierLocation.DocId
                        ));
                    }
                }
            }
        }
        #endregion
    }
}
