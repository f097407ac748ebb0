/*
 * Deletes a case with its dossiers and reports the outcome. Permissions are checked and the case
 * is read first. Each dossier is then soft deleted in its own transaction and logged against the
 * case's latest deletion operation. The case node goes to TreeHandler.RecursiveTree only when
 * every dossier succeeded or a trust code lifts access control, and a last transaction builds
 * merge data and may save an audit report into one of the case's dossiers.
 * ExtractDeleteCaseMergeData builds similar merge data, but it checks each dossier's access and
 * deletability instead of soft deleting it, and the transaction helpers record failures on the
 * result DTOs so that later steps still run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Node.DomainEvents;
using PrivaVia.Database; 
using PrivaVia.DBAppSettings;
using PrivaVia.CMail;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.Members;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using PushService.Common;
using PushService.Messages;
using PrivaVia.Cabinet.Server.Server.AttachedDossiers;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Node;
using PrivaVia.Cabinet.Server.Server.Reminder;
using PrivaVia.Cabinet.Server.Server.Search;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using log4net;
using PrivaVia.PdfSharp;
using System.Transactions;
using System.ServiceModel; 
using System.Linq.Expressions;

namespace PrivaVia.Cabinet.Server.Server.Case
{
    public partial class CaseService
    {
        /// <summary>
        /// Builds the merge data for a case deletion (case fields, caseDeleted, extracterrors and a
        /// dossiers list holding documents and attached dossiers) without DeleteCaseInternal's
        /// per-dossier transactions. Dossiers are read as the system user so the list does not
        /// depend on what the caller can see. Access is then checked per dossier unless a trust
        /// code lifts it.
        /// </summary>
        private Hashtable ExtractDeleteCaseMergeData(long caseNodeId, bool initiatedFromCleaningLists)
        {
            bool runWithoutAccessControl = false;
            F2Case f2Case = null;
            EsdhUserInfo systemUser = null;
            List<Hashtable> documents;
            DocumentMergeDataExtractor documentDataExtractor = new DocumentMergeDataExtractor();
            PrivaVia.Cabinet.Server.Server.AttachedDossiers.AttachedDossierMergeDataExtractor attachedDossierDataExtractor = new PrivaVia.Cabinet.Server.Server.AttachedDossiers.AttachedDossierMergeDataExtractor();

            // Throws when the user lacks deletion rights. The returned case is reused below as the
            // originating node and as the source of the case merge data.
            f2Case = DeleteCasePreValidation(caseNodeId, initiatedFromCleaningLists);

            // The same flag as in DeleteCaseInternal. It picks both the DTO type built per dossier
            // and which of the two branches below runs.
            runWithoutAccessControl = CurrentUserInfo.HasTrustCode(TrustCodes.CanDeleteCasesWithoutAccess) || CurrentUserInfo.HasTrustCode(TrustCodes.CanUseCleaningListsWithExtraAccess);

            systemUser = EmployeeHandler.GetSystemUser();
            // Read as the system user, so dossiers the caller cannot see are still listed and are
            // then judged one by one below.
            var caseDossiers = PrivaVia.Cabinet.Server.Server.CurrentUser.Session.Impersonate(systemUser, () => new F2DossierHandler().GetF2CaseDossiers(caseNodeId, null, int.MaxValue));
                  

            DeleteCaseDTO deleteResults = new DeleteCaseDTO();


            if (runWithoutAccessControl)
            {
                // The whole loop runs impersonating the system user. Every dossier is marked
                // successful here, so the case is always passed on below.
                PrivaVia.Cabinet.Server.Server.CurrentUser.Session.Impersonate(EmployeeHandler.GetSystemUser(),
                    delegate(EsdhUserInfo discard)
                    {
                        foreach (F2Dossier dossier in caseDossiers)
                        {
                            // With runWithoutAccessControl true this returns a
                            // DeleteCaseDossierAdvancedDTO, which is why the as-casts give
                            // non-null values. Responsible stays null when the dossier has no
                            // ResponsibleId, while Creator is always looked up.
                            DeleteCaseDossierDTO dossierDeleteResults = DeleteCaseBuildDossierDTO(dossier, runWithoutAccessControl);

                            (dossierDeleteResults as DeleteCaseDossierAdvancedDTO).Creator = EsdhPartyHandler.GetUserAsEsdhParty(null, dossier.CreatedByUserId, CurrentUserInfo, false);
                            (dossierDeleteResults as DeleteCaseDossierAdvancedDTO).Responsible = dossier.ResponsibleId == null ? null : EsdhPartyHandler.GetUserAsEsdhParty(dossier.ResponsibleUnitId, (int)dossier.ResponsibleId, CurrentUserInfo, false);
                                    
                            // One call yields tuples for the dossier's nodes, which the filters
                            // below split by parentId. Example: dossier 10 holding document 11 and
                            // attached dossier 12 with document 13 gives DeletedAttachedDocuments
                            // [11], DeletedAttachedDossiers [12], and document 13 listed under 12
                            // only.
                            List<(long nodeId, NodeTypes type, bool success, long? parentId)> treeNodeDeleteResults = TreeHandler.RecursiveTree(dossier.NodeId, CurrentUserInfo);
                            dossierDeleteResults.DeletedAttachedDocuments = treeNodeDeleteResults.Where(t => t.type == NodeTypes.Document && t.parentId == dossier.NodeId).Select(t => new DeleteDocumentDTO { NodeId = t.nodeId, Success = t.success }).ToList();
                            // Attached dossiers are taken from all results with no parent check,
                            // unlike documents, which must sit directly under the dossier.
                            dossierDeleteResults.DeletedAttachedDossiers = treeNodeDeleteResults.Where(t => t.type == NodeTypes.AttachedDossier).Select(t => new DeleteDocumentDTO { NodeId = t.nodeId, Success = t.success }).ToList();
                        
                            foreach (DeleteDocumentDTO deletedAttachedDossier in dossierDeleteResults.DeletedAttachedDossiers)
                            {
                                deletedAttachedDossier.DeletedAttachedDocuments = treeNodeDeleteResults.Where(t => t.type == NodeTypes.Document && t.parentId == deletedAttachedDossier.NodeId).Select(t => new DeleteDocumentDTO { NodeId = t.nodeId, Success = t.success }).ToList();
                            }

                            // Set true regardless of the per-node success flags. A node that
                            // failed shows only in the Success of its own DeleteDocumentDTO.
                            dossierDeleteResults.Success = true;
                            deleteResults.DossierResults.Add(dossierDeleteResults);
                        }
                    });                
            }
            else
            {
                foreach (F2Dossier dossier in caseDossiers)
                {
                    // Plain DTO here. Read access is checked first, then write access, then
                    // deletability. The first check that fails writes a message to both the
                    // case-level and the dossier-level error lists.
                    var dossierDeleteResults = DeleteCaseBuildDossierDTO(dossier, runWithoutAccessControl);

                    if (!AccessHandler.AccessRightRead(dossier.NodeId, CurrentUserInfo))
                    {
                        deleteResults.ExtractMergeDataErrors.Add(_("You do not have access to the dossier with dossier id: {0}", dossier.DocumentNumber));
                        dossierDeleteResults.ExtractMergeDataErrors.Add(_("You do not have access to the dossier"));
                        dossierDeleteResults.Success = false;
                    }
                    else if (!AccessHandler.AccessRightWrite(dossier.NodeId, CurrentUserInfo))
                    {
                        deleteResults.ExtractMergeDataErrors.Add(_("You do not have write access to the dossier '{0} (dossier id: {1})'", dossier.Title, dossier.DocumentNumber));
                        dossierDeleteResults.ExtractMergeDataErrors.Add(_("You do not have write access to the dossier"));
                        dossierDeleteResults.Success = false;
                    }
                    else
                    {
                        // The args describe a soft delete in case context with this case as the
                        // originating node. They go to CanDeleteDossierForEveryone, whose Success
                        // and Failure decide the dossier's result.
                        var deleteDossierResult = new Cabinet.Server.Server.Dossier.DossierService.DeleteDossierArgs
                        {
                            DeletionType = Cabinet.Server.Server.Dossier.DossierService.DossierDeletionType.SoftDelete,
                            DossierNodeId = dossier.NodeId,
                            DeleteNodeContextArgs = new DeleteNodeContextArgs
                            {
                                Context = NodeDeleteContext.Case,
                                OriginatingNodeId = f2Case.NodeId
                            }
                        };

                        var dossierService = new Cabinet.Server.Server.Dossier.DossierService();
                        var deleteDossierPerformResult = dossierService.CanDeleteDossierForEveryone(deleteDossierResult, dossier);

                        dossierDeleteResults.Success = deleteDossierPerformResult.Success;

                        // The same message is copied into both lists, so the case-level list
                        // gathers one entry per failing dossier.
                        if (deleteDossierPerformResult.Failure)
                        {
                            deleteResults.ExtractMergeDataErrors.Add(deleteDossierPerformResult.ErrorMessage.Message);
                            dossierDeleteResults.ExtractMergeDataErrors.Add(deleteDossierPerformResult.ErrorMessage.Message);
                        }
                    }

                    // Added in all three outcomes, so after the loop the count check below matches
                    // the number of dossiers read.
                    deleteResults.DossierResults.Add(dossierDeleteResults);
                }
            }

            // Example: with three dossiers of which one is refused, All fails and CaseDeleted is
            // not set here. With either trust code the case is passed on regardless of dossier
            // results.
            if (runWithoutAccessControl || ((caseDossiers.Count == deleteResults.DossierResults.Count) && deleteResults.DossierResults.All(dr => dr.Success)))
            {
                // Uses the system user, not the caller. FirstOrDefault picks the entry for the
                // case node itself from the results.
                var recursiveDeleteResults = TreeHandler.RecursiveTree(f2Case.NodeId, EmployeeHandler.GetSystemUser());
                var caseDeleteResult = recursiveDeleteResults.FirstOrDefault(i => i.NodeType == NodeTypes.EsdhCase);

                deleteResults.CaseDeleted = caseDeleteResult.Result;
            }

            // Built after the decision above, so caseDeleted and the collected errors reflect it.
            Hashtable data = new CaseMergeDataExtractor().ExtractCaseData(f2Case, false, true);
            List<Hashtable> dossiers = new List<Hashtable>();

            data["caseDeleted"] = deleteResults.CaseDeleted;
            data["extracterrors"] = deleteResults.ExtractMergeDataErrors;

            PrivaVia.Cabinet.Server.Server.Dossier.DossierMergeDataExtractor dossierMergeDataExtractor = new PrivaVia.Cabinet.Server.Server.Dossier.DossierMergeDataExtractor();
            foreach (DeleteCaseDossierDTO deletedDossier in deleteResults.DossierResults)
            {
                // Matched back by NodeId to the dossier read at the start, because the DTO carries
                // only ids and a few fields.
                F2Dossier dossier = caseDossiers.FirstOrDefault(d => d.NodeId == deletedDossier.NodeId);
                Hashtable dossierData = dossierMergeDataExtractor.ExtractMergeData(
                                                                                    dossier, 
                                                                                    false, 
                                                                                    false, 
                                                                                    false, 
                                                                                    false, 
                                                                                    false, 
                                                                                    true, 
                                                                                    false,
                                                                                    true);

                // extracterrors is only added when the dossier has at least one error, so the key
                // is absent for dossiers without errors.
                dossierData["dossierDeleted"] = deletedDossier.Success;

                if (deletedDossier.ExtractMergeDataErrors.Any())
                    dossierData["extracterrors"] = deletedDossier.ExtractMergeDataErrors;

                documents = new List<Hashtable>();

                foreach (var item in deletedDossier.DeletedAttachedDocuments)
                {
                    // Read as the system user. A null result skips the document, but hasDocuments
                    // below still counts it because it comes from the tree results rather than
                    // from the documents found.
                    var doc = DocHandler.GetDocumentInfo(item.NodeId, -1, systemUser, false,
                                                                     "You do not have access to this document", false);

                    if (doc != null)
                    {
                        Hashtable documentData = documentDataExtractor.ExtractMergeData(doc, false);
                        documents.Add(documentData);
                    }
                }

                dossierData["documents"] = documents;

                dossierData["hasDocuments"] = deletedDossier.DeletedAttachedDocuments.Any();

                List<Hashtable> attachedDossierList = new List<Hashtable>();

                foreach (var deletedAttachedDossier in deletedDossier.DeletedAttachedDossiers)
                {
                    // Read under system-user impersonation. An attached dossier that comes back
                    // null is left out of the list together with its documents.
                    AttachedDossier attachedDossier =
                        PrivaVia.Cabinet.Server.Server.CurrentUser.Session.Impersonate(systemUser,
                            () => new AttachedDossierHandler().ReadAttachedDossier(deletedAttachedDossier.NodeId));

                    if (attachedDossier != null)
                    {
                        Hashtable attachedDossierData =
                            attachedDossierDataExtractor.ExtractMergeData(attachedDossier, false);

                        List<Hashtable> attachedDossierDocuments = new List<Hashtable>();

                        foreach (var item in deletedAttachedDossier.DeletedAttachedDocuments)
                        {
                            // Same rule as for dossier documents: null results are skipped, while
                            // hasDocuments is taken from the tree results.
                            var attachedDossiersDoc = DocHandler.GetDocumentInfo(item.NodeId, -1, systemUser, false, "You do not have access to this document");
                            if (attachedDossiersDoc != null)
                            {
                                Hashtable documentData = documentDataExtractor.ExtractMergeData(attachedDossiersDoc, false);
                                attachedDossierDocuments.Add(documentData);
                            }
                        }

                        attachedDossierData["documents"] = attachedDossierDocuments;

                        attachedDossierData["hasDocuments"] = deletedAttachedDossier.DeletedAttachedDocuments.Any();

                        attachedDossierList.Add(attachedDossierData);
                    }
                }

                dossierData["attacheddossiers"] = attachedDossierList;

                // Taken from the tree results, so it can be true while attacheddossiers is empty
                // when every read returned null.
                dossierData["hasAttachedDossiers"] = deletedDossier.DeletedAttachedDossiers.Any();

                dossiers.Add(dossierData);
            }

            data["dossiers"] = dossiers;

            return data;
        }

        /// <summary>
        /// Entry point for a plain deletion: not from cleaning lists and without merge data, so
        /// only the DTO of the returned pair is used.
        /// </summary>
        public DeleteCaseDTO DeleteCase(DeleteCaseArgs args)
        {
            return DeleteCaseInternal(args, false, false).Item1;
        }

        /// <summary>
        /// Runs the deletion as separate transactions: one validates and gathers the dossiers, one
        /// runs per dossier, one handles the case node and one builds the report. A failed dossier,
        /// case or report step is recorded on the DTO and the method carries on. Merge data is
        /// returned only when populateMergeData and args.PopulateMergeData are both true and the
        /// call is not from cleaning lists.
        /// </summary>
        public (DeleteCaseDTO, Hashtable) DeleteCaseInternal(DeleteCaseArgs args, bool populateMergeData, bool initiatedFromCleaningLists)
        {
            Condition.Requires(args, "args").IsNotNull();
            
            bool runWithoutAccessControl = false;
            F2Case f2Case = null;
            EsdhUserInfo systemUser = null;
            EsdhUserInfo actingUser = null;
            DeleteCaseDTO deleteResults = new DeleteCaseDTO();
            List<F2Dossier> caseDossiers = null;

            // Nothing here catches an exception such as access denied, so it leaves the method
            // before any dossier deletion step starts.
            this.RunInTransactionHelper(() =>
            {
                f2Case = DeleteCasePreValidation(args.CaseNodeId, initiatedFromCleaningLists);

                runWithoutAccessControl = CurrentUserInfo.HasTrustCode(TrustCodes.CanDeleteCasesWithoutAccess) || 
                                          CurrentUserInfo.HasTrustCode(TrustCodes.CanUseCleaningListsWithExtraAccess);

                systemUser = EmployeeHandler.GetSystemUser();
                // Kept for the report title and for the DTO's ActingUser, which is set in the
                // report step.
                actingUser = CurrentUserInfo ?? throw new ArgumentNullException("Needs a logged in employee.");

                caseDossiers = PrivaVia.Cabinet.Server.Server.CurrentUser.Session.Impersonate(systemUser, () => new F2DossierHandler().GetF2CaseDossiers(args.CaseNodeId, null, int.MaxValue));
            });
            

            // dryRun is false, so each dossier is soft deleted in its own transaction, and the
            // first delegate, despite its parameter name, logs only after the soft delete
            // succeeded. LogCaseItemDeleted throws when no case-deletion operation exists, which
            // marks the dossier failed through the third delegate.
            var dossierResults = DeleteCaseDossiersRunInTransaction(
                (dossier, dossierDeleteResults) => 
                {
                    this.LogCaseItemDeleted(dossier.NodeId, NodeTypes.EsdhDossier, args.CaseNodeId);
                },               
                (dossier) =>
                {
                    return DeleteCaseBuildDossierDTO(dossier, runWithoutAccessControl);
                },
                (exception, dossierDeleteResults) =>
                {
                    // The case-level entry names the dossier node id and passes the message
                    // through _, while the dossier's own list gets the raw message.
                    deleteResults.ExtractMergeDataErrors.Add(_("Error deleting dossier '{0}': {1}", dossierDeleteResults.NodeId, _(exception.Message)));
                    dossierDeleteResults.ExtractMergeDataErrors.Add(exception.Message);
                }, 
                caseDossiers, 
                false);

            deleteResults.DossierResults = dossierResults;

            // Same rule as in ExtractDeleteCaseMergeData: one failed dossier keeps the case unless
            // a trust code lifts access control.
            if (runWithoutAccessControl || ((caseDossiers.Count == deleteResults.DossierResults.Count) && deleteResults.DossierResults.All(dr => dr.Success)))
            {
                // The case log entry is written before the tree call in the same step. If either
                // throws, the handler sets CaseDeleted false and keeps the message in
                // DeleteException instead of rethrowing.
                this.RunInTransactionHelper(f2Case, deleteResults, (c, dto) =>
                {
                    this.LogCaseItemDeleted(c.NodeId, NodeTypes.EsdhCase, args.CaseNodeId);

                    // Self-service proxy users have no counterpart in this product, so none are deleted here;
                    // the impersonation (on-behalf-of) entries are another thing and stay.

                    var recursiveDeleteResults = TreeHandler.RecursiveTree(c.NodeId, EmployeeHandler.GetSystemUser());
                    var caseDeleteResult = recursiveDeleteResults.FirstOrDefault(i => i.NodeType == NodeTypes.EsdhCase);

                    // Only the case node's own entry is read; the other entries in
                    // recursiveDeleteResults are not inspected.
                    dto.CaseDeleted = caseDeleteResult.Result;
                },  (exception, dto) =>
                {
                    dto.CaseDeleted = false;
                    dto.DeleteException = exception.Message;
                });
            }

            // Runs even when the case was not deleted. A failure sets ReportFailed and
            // ReportException and yields a null node id and null merge data.
            var reportData = this.RunInTransactionHelper(f2Case, deleteResults, (c, dto) =>
            {
                long? reportNodeId = null;

                dto.ActingUser = actingUser;
                var reportData = new CaseMergeDataExtractor().ExtractCaseData(c, false, true);
                reportData["caseDeleted"] = dto.CaseDeleted;
                // Only successful dossier DTOs are listed, so an empty list together with
                // caseDeleted false means nothing was removed and no report is saved.
                reportData["dossiers"] = dto.DossierResults.Where(d => d.Success).ToList();

                // A report is saved only when one was requested, the case has a dossier to hold it
                // and the extracted data contains items that were removed.
                if (args.GenerateReportForDeletedItems && caseDossiers.Any(d => d.CaseNodeId == c.NodeId) && ReportContainsItemsToCleaningListsPresented(reportData))
                {
                    // Saved into the first dossier of the case from the list read before deletion.
                    // Security groups are collected from every dossier as the system user and
                    // deduplicated with SameGroupOrEmployeeRegardlessOfNodeComparer.
                    reportNodeId = AdvancedRasteringService.TrySaveReport(
                        "CasesDeletedAuditReport",
                        reportData,
                        0,
                        String.Format(_("CasesDeletedAuditReportTitle"), dto.ActingUser.Username),
                        TitleType.CasesDeletedAuditReport,
                        caseDossiers.FirstOrDefault(d => d.CaseNodeId == c.NodeId).NodeId,
                        null,
                        caseDossiers.SelectMany(d => NodeAccessHandler.GetSecurityGroups(d.NodeId, systemUser)).Distinct(new NodeAccess.SameGroupOrEmployeeRegardlessOfNodeComparer()).ToList()
                        );
                }

                // Merge data is dropped for cleaning-list calls and when args.PopulateMergeData is
                // false. The node id stays null when no report was saved.
                return (reportNodeId, initiatedFromCleaningLists || !args.PopulateMergeData ? null : reportData);
            },  (exception, dto) =>
            {
                dto.ReportFailed = true;
                dto.ReportException = exception.Message;
                return ((long?)null, (Hashtable)null);
            });

            var (reportNodeId, mergeData) = reportData;

            // Without a report request ReportNodeId is left untouched.
            if (args.GenerateReportForDeletedItems)
                deleteResults.ReportNodeId = reportNodeId;

            // populateMergeData is a second gate; DeleteCase passes false, so its merge data is
            // always discarded.
            return (deleteResults, populateMergeData ? mergeData : null);
        }

        /// <summary>
        /// The deletion report lists removed items: the case when it was deleted and the dossiers
        /// that were deleted.
        /// </summary>
        private static bool ReportContainsItemsToCleaningListsPresented(Hashtable mergeData)
        {
            // is true matches only a boxed true, so a missing or false caseDeleted falls through
            // to the dossiers check. A missing or non-collection dossiers value makes ?. yield
            // null, which compares as false.
            return mergeData["caseDeleted"] is true || (mergeData["dossiers"] as ICollection)?.Count > 0;
        }

        /// <summary>
        /// Checks that the caller may delete, then reads the case with node access checks lifted
        /// only for holders of either trust code.
        /// </summary>
        private F2Case DeleteCasePreValidation(long caseNodeId, bool initiatedFromCleaningLists)
        {
            bool mayDelete = CurrentUserInfo.HasTrustCode(TrustCodes.CanDeleteCasesWithoutAccess) || CurrentUserInfo.HasUserPrivilege(PrivilegeTypeType.CanDeleteCases);
            bool mayDeleteInCleaningList = CurrentUserInfo.HasTrustCode(TrustCodes.CanUseCleaningListsWithExtraAccess) || CurrentUserInfo.HasUserPrivilege(PrivilegeTypeType.CanUseCleaningListsWithoutExtraAccess);

            // Example: a user with only the CanUseCleaningListsWithoutExtraAccess privilege passes
            // when initiatedFromCleaningLists is true, but is refused through DeleteCase, which
            // passes false.
            if (!mayDelete && !(initiatedFromCleaningLists && mayDeleteInCleaningList))
                throw new AccessDeniedException("User does not have a role or privilege with access to deleting cases");


            // Saves the current value of the shared flag so it can be put back after the read,
            // also when Read throws.
            bool oldDisableNodeAccessChecksOnReads = CaseHandler.DisableNodeAccessChecksOnReads;
            
            // Other users read the case with the checks on.
            CaseHandler.DisableNodeAccessChecksOnReads = CurrentUserInfo.HasTrustCode(TrustCodes.CanDeleteCasesWithoutAccess) || CurrentUserInfo.HasTrustCode(TrustCodes.CanUseCleaningListsWithExtraAccess);
                      
            F2Case f2Case;
            try
            {
                f2Case = Read(caseNodeId);
            }
            finally
            {
                CaseHandler.DisableNodeAccessChecksOnReads = oldDisableNodeAccessChecksOnReads;
            }
            
            // A null read is handed to ThrowAccessDeniedException with the node id instead of
            // being returned.
            if (f2Case == null)
                ThrowAccessDeniedException(caseNodeId);
            
            return f2Case;
        }


        /// <summary>
        /// Writes one event log row for a removed item, tied to the case's most recent deletion
        /// operation. That operation must exist first; otherwise this throws ArgumentException,
        /// which in DeleteCaseInternal happens inside the item's own step.
        /// </summary>
        public void LogCaseItemDeleted(long itemNodeId, NodeTypes nodeType, long caseNodeId)
        {
            var logHandler = new CaseDeletedEventLogHandler();
            var dbHandler = new DBHandler();

            var lastCreatedOp = new CaseDeletedOperationHandler().GetLatestFromCaseNodeId(caseNodeId);
            if (lastCreatedOp == null)
                throw new ArgumentException($"Case (nodeId: {caseNodeId}) deletion has been started without creating a reason. Stopping after deleting first item.");

            var caseDeletedOperationId = lastCreatedOp.Id;

            switch (nodeType)
            {
                case NodeTypes.EsdhCase:

                    // The case number must come back as a string; null or any other type writes no
                    // entry and raises no error.
                    var objCaseNr = dbHandler.ExecuteScalar($"SELECT F2CaseNumber" +
                                                            $" FROM F2Case" +
                                                            $" WHERE nodeid = @param1", itemNodeId);

                    var caseNr = objCaseNr as string;
                    if(caseNr != null)
                    {
                        logHandler.CreateLogEntry(new CaseDeletedEventLog(caseNr, caseNodeId, itemNodeId, nodeType, "Case with id " + caseNr + " has been deleted", caseDeletedOperationId));
                    }

                    break;
                

                case NodeTypes.EsdhDossier:

                    var objDosDocNr = dbHandler.ExecuteScalar( $"SELECT documentNumber" +
                                                               $" FROM F2dossier" +
                                                               $" WHERE nodeid = @param1", itemNodeId);

                    // The pattern accepts only a boxed long, so any other value, including null
                    // for a missing row, skips logging without error.
                    if (objDosDocNr is long dosDocNr)
                    {
                        logHandler.CreateLogEntry(new CaseDeletedEventLog(dosDocNr.ToString(), caseNodeId, itemNodeId, nodeType, $"Dossier with id {dosDocNr.ToString()} has been deleted", caseDeletedOperationId));
                    }

                    break;
                

                case NodeTypes.AttachedDossier:

                    // Joins the attached dossier's node to its parent dossier, so the entry
                    // carries the parent's document number.
                    var objDosDocNrAtt = dbHandler.ExecuteScalar($"SELECT f2d.documentNumber" +
                                                                 $" FROM Node n" +
                                                                 $" join F2dossier f2d on n.parentId = f2d.nodeId" +
                                                                 $" WHERE n.id = @param1", itemNodeId);

                    if (objDosDocNrAtt is long dosDocNrAtt)
                    {
                        logHandler.CreateLogEntry(new CaseDeletedEventLog(dosDocNrAtt.ToString(), caseNodeId, itemNodeId, nodeType, $"Attached dossier on dossier with id {dosDocNrAtt.ToString()} has been deleted", caseDeletedOperationId));
                    }

                    break;

                case NodeTypes.Document:

                    var logObj = dbHandler.ExecuteScalar($"SELECT DocumentId" +
                                                         $" FROM Documents" +
                                                         $" WHERE nodeId = @param1", itemNodeId);

                    if (logObj is long docId)
                    {
                        logHandler.CreateLogEntry(new CaseDeletedEventLog(docId.ToString(), caseNodeId, itemNodeId, nodeType, $"Document with id {docId.ToString()} has been deleted", caseDeletedOperationId));
                    }

                    break;
                    

                default:
                    // Node types without a case here are refused rather than silently left
                    // unlogged.
                    throw new NotImplementedException($"NodeType {nodeType} (id: {itemNodeId}) has not been defined for logging when deleted from case (id: {caseNodeId})");
            }
        }

        /// <summary>
        /// Runs the action in one database transaction. With rollback set (a dry run) the
        /// transaction is rolled back even when the action succeeds.
        /// </summary>
        private void RunInTransactionHelper(Action action, bool rollback = false)
        {
            // Exceptions from action are not caught here; the two overloads below catch them.
            new DBHandler().ExecuteInTransaction(() => action(), rollback);
        }

        /// <summary>
        /// Runs one step of a case deletion in its own transaction; a failure is handed to
        /// handleException with the result DTO instead of being thrown.
        /// </summary>
        private void RunInTransactionHelper(F2Case f2Case, DeleteCaseDTO dto, Action<F2Case, DeleteCaseDTO> action, Action<Exception, DeleteCaseDTO> handleException)
        {
            try
            {
                // Every exception is caught, logged and passed to handleException, which decides
                // what the DTO records. Nothing is rethrown, so the caller goes on to its next
                // step.
                RunInTransactionHelper(() => action(f2Case, dto));
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                handleException(exception, dto);
            }
        }

        private T RunInTransactionHelper<T>(F2Case f2Case, DeleteCaseDTO dto, Func<F2Case, DeleteCaseDTO, T> action, Func<Exception, DeleteCaseDTO, T> handleException)
        {
            // result is assigned inside the closure. On failure the handler's value is returned
            // instead, as with the report step's (null, null).
            T result = default(T);
            try
            {
                RunInTransactionHelper(() => { result = action(f2Case, dto); });
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                return handleException(exception, dto);
            }
            return result;
        }

        /// <summary>
        /// Each dossier gets its own transaction, so one failing dossier does not undo the others.
        /// In a dry run every transaction is rolled back and only the action runs; otherwise the
        /// dossier is soft deleted first and the action runs only when that succeeded.
        /// </summary>
        private List<DeleteCaseDossierDTO> DeleteCaseDossiersRunInTransaction(Action<F2Dossier, DeleteCaseDossierDTO> dryRunAction, Func<F2Dossier, DeleteCaseDossierDTO> buildDTO,
            Action<Exception, DeleteCaseDossierDTO> handleException, List<F2Dossier> dossiers, bool dryRun)
        {
            var results = new List<DeleteCaseDossierDTO>();
            var dossierService = new DossierService();
            foreach (F2Dossier dossier in dossiers)
            {
                // Built before the transaction so that the catch block can use it. It is added to
                // results in every outcome, giving one DTO per input dossier.
                DeleteCaseDossierDTO dto = buildDTO(dossier);
                try
                {
                    RunInTransactionHelper(() =>
                    {
                        if (!dryRun)
                        {
                            // The soft delete runs in case context and names the dossier's
                            // parentId as the originating node.
                            var deleteResult = dossierService.DeleteForEveryone(new DossierService.DeleteDossierArgs
                            {
                                DeletionType = DossierService.DossierDeletionType.SoftDelete,
                                DossierNodeId = dossier.NodeId,
                                DeleteNodeContextArgs = new DeleteNodeContextArgs { Context = NodeDeleteContext.Case, OriginatingNodeId = dossier.parentId }
                            }, dossier);
                            dto.Success = deleteResult.Success;
                            // A refused delete returns early, so the action is skipped and Success
                            // stays false. The added message is null when ErrorMessage is null.
                            if (!deleteResult.Success)
                            {
                                dto.ExtractMergeDataErrors.Add(deleteResult.ErrorMessage?.Message);
                                return;
                            }
                        }
                        // In a dry run this is the only work done and the transaction is rolled
                        // back. dto.Success then keeps whatever buildDTO set.
                        dryRunAction(dossier, dto);
                    }, dryRun);
                }
                catch (Exception exception)
                {
                    logger.Error(exception);
                    // Forced false even when the soft delete succeeded and only the action threw.
                    dto.Success = false;
                    handleException(exception, dto);
                }
                results.Add(dto);
            }
            return results;
        }

        /// <summary>
        /// Users allowed to delete without access control get the advanced DTO, which can carry the
        /// dossier's number, title, creator, responsible and delete result.
        /// </summary>
        private DeleteCaseDossierDTO DeleteCaseBuildDossierDTO(F2Dossier dossier, bool runWithoutAccessControl)
        {
            // The plain DTO carries only the node id; DocumentNumber is cast to int? for the
            // advanced one.
            return runWithoutAccessControl
                ? new DeleteCaseDossierAdvancedDTO { NodeId = dossier.NodeId, DossierNumber = (int?)dossier.DocumentNumber, DossierTitle = dossier.Title }
                : new DeleteCaseDossierDTO { NodeId = dossier.NodeId };
        }

        /// <summary>
        /// Marks the dossier failed and, for advanced DTOs when access control is lifted, keeps the
        /// exception message in DeleteResult.
        /// </summary>
        private void DeleteCaseHandleDossierException(Exception exception, DeleteCaseDossierDTO dto, bool runWithoutAccessControl)
        {
            dto.Success = false;
            if (runWithoutAccessControl && dto is DeleteCaseDossierAdvancedDTO advancedDto)
                advancedDto.DeleteResult = exception.Message;
        }
    }
}
