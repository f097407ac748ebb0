/*
 * Prepares the deletion of cases in two ways: a dry run that tests, dossier by dossier, whether
 * the current user could soft-delete each dossier of a case, and PDF reports written before
 * deletion. DeleteCaseDryRun validates the case and loads its dossiers in one transaction. It then
 * hands the per-dossier work to DeleteCaseDossiersRunInTransaction through callbacks that build,
 * fill and fail each result object. The report methods fill a Hashtable of merge data per case and
 * merge it into CasePreDeletionTemplate. They convert the HTML to a temporary PDF file, store its
 * bytes as a document in a report dossier, and place that dossier in the current user's inbox.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.MergeFields;
using PrivaVia.Utility;
using CuttingEdge.Conditions;


namespace PrivaVia.Cabinet.Server.Server.Case
{
    public partial class CaseService
    {
        /// <summary>
        /// Returns one result per dossier of the case, plus the reason of the latest recorded
        /// deletion operation for that case. The last argument true is passed to
        /// DeleteCaseDossiersRunInTransaction, which decides how the soft deletes requested below
        /// are run.
        /// </summary>
        public DeleteCaseDryRunDTO DeleteCaseDryRun(DeleteCaseDryRunArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            var dryRunResult = new DeleteCaseDryRunDTO();

            // The callbacks below capture this flag, so it must be set in the first transaction
            // before DeleteCaseDossiersRunInTransaction runs them.
            bool runWithoutAccessControl = false;

            F2Case f2Case = null;
            List<F2Dossier> caseDossiers = null;

            var dossierService = new DossierService();

            RunInTransactionHelper(() =>
            {
                // Passing false here and true to RunInTransactionHelper are flags for those
                // helpers.
                f2Case = DeleteCasePreValidation(args.CaseNodeId, false);

                // The dossiers are read while impersonating the system user, so the list does not
                // depend on the current user's rights. Access is then checked for each dossier in
                // the callback.
                caseDossiers = Session.Impersonate(EmployeeHandler.GetSystemUser(), () => new F2DossierHandler().GetF2CaseDossiers(args.CaseNodeId, null, int.MaxValue));

                // Only users with this trust code get the extra details of the advanced result
                // type for failing dossiers.
                runWithoutAccessControl = CurrentUserInfo.HasTrustCode(TrustCodes.CanDeleteCasesWithoutAccess);
            }, true);

            dryRunResult.DossierResults = DeleteCaseDossiersRunInTransaction(
                dryRunAction: (dossier, dto) =>
                {
                    StatusMessage statusMessage = null;

                    // A dossier the user cannot read is reported as Forbidden, and no delete is
                    // attempted.
                    bool hasAccess = AccessHandler.AccessRightRead(dossier.NodeId, this.CurrentUserInfo.StaffId);

                    if (!hasAccess)
                    {
                        statusMessage = new StatusMessage(StatusMessage.StatusCodeType.Forbidden, _("Either the dossier does not exist or you do not have access to it"));
                    }
                    else
                    {
                        // A null ErrorMessage counts as success. Any other message marks the
                        // dossier as failing and becomes its DeleteResult text.
                        statusMessage = dossierService.DeleteForEveryone(
                            new DossierService.DeleteDossierArgs()
                            {
                                DeletionType = DossierService.DossierDeletionType.SoftDelete,
                                DossierNodeId = dossier.NodeId,
                            },
                            dossier)
                            .ErrorMessage;
                    }

                    if (statusMessage != null)
                    {
                        // The details are filled only when the trust code holds and the built DTO
                        // is the advanced type. In every other case only Success is set.
                        if (runWithoutAccessControl && (dto is DeleteCaseDossierAdvancedDTO castedDossierDto))
                        {
                            castedDossierDto.DeleteResult = statusMessage.Message;
                            castedDossierDto.Creator = EsdhPartyHandler.GetUserAsEsdhParty(null, dossier.CreatedByUserId, CurrentUserInfo, false);
                            // Responsible stays null when the dossier has no ResponsibleId.
                            castedDossierDto.Responsible = dossier.ResponsibleId == null ? null : EsdhPartyHandler.GetUserAsEsdhParty(dossier.ResponsibleUnitId, dossier.ResponsibleId.Value, CurrentUserInfo, false);
                        }

                        dto.Success = false;
                    }
                    else
                    {
                        dto.Success = true;
                    }
                },
                buildDTO: (dossier) => DeleteCaseBuildDossierDTO(dossier, runWithoutAccessControl),
                handleException: (exception, dto) => DeleteCaseHandleDossierException(exception, dto, runWithoutAccessControl),
                caseDossiers,
                true);


            // This runs after the dossier transaction. PreviousReason stays unset when no earlier
            // deletion operation exists for the case.
            CaseDeletedOperation latestCaseDeleteOperation = new CaseDeletedOperationHandler().GetLatestFromCaseNodeId(args.CaseNodeId);
            if (latestCaseDeleteOperation != null)
                dryRunResult.PreviousReason = latestCaseDeleteOperation.Reason;

            return dryRunResult;
        }


        /// <summary>
        /// Builds a single PDF report for one case and adds it to an existing dossier given by
        /// reportDossierNodeId, then puts that dossier in the current user's inbox.
        /// </summary>
        public void GenerateReportPreDeletingCase(long caseNodeId, long reportDossierNodeId, string deleteReason, bool initiatedFromCleaningLists)
        {

            // HtmlMerge 
            Hashtable mergeData = ExtractDeleteCaseMergeData(caseNodeId, initiatedFromCleaningLists);
            // The template reads today's date from the "today" merge field.
            mergeData["today"] = DateTime.Today;
            var mergeFile = HtmlMerge.Merge("c", mergeData, "CasePreDeletionTemplate", "ProcessPreDeleteCase", F2HtmlTemplateHandler.CaseTemplateDir);

            // Convert the html file to a pdf
            string path = null;
            byte[] content = null;

            // The finally block removes the temporary PDF even when reading it fails. An
            // IOException during the delete is only logged, so the report is still stored.
            try
            {
                path = HtmlToPdfConverter.ConvertHtmlToPdfFile(mergeFile, F2HtmlTemplateHandler.CaseTemplateDir);
                content = File.ReadAllBytes(path);
            }
            finally
            {
                try
                {
                    // The path stays null if the conversion throws, and then there is no file to
                    // delete.
                    if (!string.IsNullOrWhiteSpace(path))
                        File.Delete(path);
                }
                catch (IOException ex)
                {
                    logger.Warn(ex.Message, ex);
                }
            }

            // Add the attachment to the dossier
            var document = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId);
            // The case number and title come from merge keys that carry the
            // MergeFieldConstants.Case prefix.
            document.Name = _("Report for deleted case '{0}: {1}'", mergeData[MergeFieldConstants.Case + "f2casenumber"], mergeData[MergeFieldConstants.Case + "title"]);
            document.FileExtension = ".pdf";
            // The document is stored with an MD5 of its bytes and placed at the top of the
            // dossier.
            DocHandler.CreateDocument(document, content, Document.ContentMd5(content), parentNodeId: reportDossierNodeId, userInfo: this.CurrentUserInfo, insertPosition: NodeHandler.DocumentInsertPosition.Top);

            // Add the report dossier to the inboxes of the people closing the report
            new DossierLocationService().AddDossierToInbox(reportDossierNodeId, ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserId, null);
        }


        /// <summary>
        /// Creates a new report dossier and adds one PDF per case to it, each merged from that
        /// case's own Hashtable. Returns the dossier's node id together with the combined merge
        /// data.
        /// </summary>
        public (long reportDossierNodeId, Hashtable mergeData) GenerateReportPreDeletingCases(List<long> caseNodeIds, string deleteReason, bool initiatedFromCleaningLists)
        {
            Hashtable mergeData = ExtractCasesForDeletionMergeData(caseNodeIds, initiatedFromCleaningLists);
            mergeData["today"] = DateTime.Today;
            mergeData["deleteReason"] = deleteReason;

            var newDossierHandler = new F2DossierHandler();

            // The title and mail body carry the case count. For example, three ids give "Report
            // for deletion of 3 cases".
            F2Dossier reportDossier = newDossierHandler.CreateNewEmptyDossier(new NewEmptyDossierArgs()
            {
                Title = _("Report for deletion of {0} cases", caseNodeIds.Count),
                UseUserAsCreator = true,
                MailBody = _("Report for deletion of {0} cases", caseNodeIds.Count),
            });

            // Every entry was built by ExtractCasesForDeletionMergeData. An empty id list yields a
            // dossier with no documents, which is still added to the inbox.
            var casesDataList = mergeData["cases"] as List<Hashtable>;
            foreach (var caseData in casesDataList)
            {
                var mergeFile = HtmlMerge.Merge("c", caseData, "CasePreDeletionTemplate", "ProcessPreDeleteCase", F2HtmlTemplateHandler.CaseTemplateDir);

                // Convert the html file to a pdf
                string path = null;
                byte[] content = null;

                try
                {
                    // Same temporary-file handling as in the single-case report, repeated for each
                    // case.
                    path = HtmlToPdfConverter.ConvertHtmlToPdfFile(mergeFile, F2HtmlTemplateHandler.CaseTemplateDir);
                    content = File.ReadAllBytes(path);
                }
                finally
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(path))
                            File.Delete(path);
                    }
                    catch (IOException ex)
                    {
                        logger.Warn(ex.Message, ex);
                    }
                }

                // Add the attachment to the dossier
                var document = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId);
                document.Name = _("Report for deleted case '{0}: {1}'", caseData[MergeFieldConstants.Case + "f2casenumber"], caseData[MergeFieldConstants.Case + "title"]);
                document.FileExtension = ".pdf";

                DocHandler.CreateDocument(document, content, Document.ContentMd5(content), parentNodeId: reportDossier.NodeId, userInfo: this.CurrentUserInfo, insertPosition: NodeHandler.DocumentInsertPosition.Top);
            }

            // Add the report dossier to the inboxes of the people closing the report
            new DossierLocationService().AddDossierToInbox(reportDossier.NodeId, ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserId, null);

            // mergeData holds "cases", "today" and "deleteReason" at its top level.
            return (reportDossier.NodeId, mergeData);
        }

        /// <summary>
        /// Wraps the per-case merge data in a list under the "cases" key, in input order. A
        /// duplicate id produces a duplicate entry.
        /// </summary>
        private Hashtable ExtractCasesForDeletionMergeData(List<long> caseNodeIds, bool initiatedFromCleaningLists)
        {
            var hashtable = new Hashtable();

            var caseData = new List<Hashtable>();
            foreach (long caseNodeId in caseNodeIds)
            {
                caseData.Add(ExtractDeleteCaseMergeData(caseNodeId, initiatedFromCleaningLists));
            }
            hashtable["cases"] = caseData;

            return hashtable;
        }

    }
}
