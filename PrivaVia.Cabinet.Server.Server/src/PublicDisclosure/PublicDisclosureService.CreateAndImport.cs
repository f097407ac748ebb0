/*
 * Implements the public disclosure operations of the service: building report data for a PDF or
 * Excel export, creating a disclosure on a new or existing case, saving its content settings,
 * adding a new PDF version, and importing another case's disclosure. Every public operation except
 * the GDPR wrapper and its executors checks the license, and most then check write access to the
 * case before changing data. Write operations log through LogDB and end by reloading the whole
 * disclosure through GetFullPublicDisclosure. The GDPR path is a chain that creates a case first
 * and then hands that case's node id to NewPublicDisclosure. Import copies each source dossier
 * that is not already present and reports those that are through exceptions.
 */
using Antlr4.StringTemplate.Misc;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.IgnoreFilter;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Pdf.Common;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    /// <summary>
    /// A service class for interaction with the Public Disclosure subsystem. Public Disclosure concerns printing and
    /// managing a report of a case's dossiers and documents.
    /// </summary>
    public partial class PublicDisclosureService
    {
        #region GetPublicDisclosureForPublicDisclosureSearch - Gets information for a PublicDisclosure that is used to create a PDF
        /// <summary>
        /// This method is used when retrieving information for the internal Public Disclosure Report
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public PublicDisclosureDTO GetInfoForPublicDisclosure(GetInfoForPublicDisclosureArgs args, bool isPublicDisclosureForExcel = false)
        {
            // The PDF report and the Excel export are checked against different licenses, chosen
            // by the same flag that later changes which fields and sub-lists are filled.
            if (!isPublicDisclosureForExcel) VerifyOldLicense(); else VerifyExcelLicense();
            Condition.Requires(args, nameof(args)).IsNotNull();

            var dossierDtoList = new List<PublicDisclosureDossierDTO>();
            // Collects the ids of dossiers that F2DossierHandler.Read returned null for; they are
            // reported back in FailedDossierNodeIds instead of stopping the whole report.
            var dossierIdList = new List<long>();

            foreach (var dossierId in args.DossierIds)
            {
                var dossier = F2DossierHandler.Read(dossierId);
                if (dossier == null)
                {
                    dossierIdList.Add(dossierId);
                    continue;
                }

                // When ignoreFilters is null, nothing is treated as ignored: both flags stay false
                // and no dossier or document is marked as being in the ignore filter.
                bool ignoreEndorsements = ignoreFilters != null && ignoreFilters.AreEndorsementsIgnored();
                bool ignoreRequisitions = ignoreFilters != null && ignoreFilters.AreRequisitionsIgnored();

                // For Excel, endorsements and requisitions are always marked ignored, whatever the
                // filter says.
                if (isPublicDisclosureForExcel) // override and don't care for the report
                {
                    ignoreEndorsements = true;
                    ignoreRequisitions = true;
                }

                var dossierDto = new PublicDisclosureDossierDTO
                {
                    NodeId = dossier.NodeId,
                    DocumentNumber = dossier.DocumentNumber,
                    Title = dossier.Title,
                    Responsible = dossier.ResponsibleName,
                    LetterDate = dossier.DossierDate ?? dossier.MailReceivedDate ?? dossier.MailSendDate,
                    CaseTitle = dossier.CaseTitle,
                    DocumentAccessType = dossier.DocumentAccessType,
                    F2CaseNumber = dossier.F2CaseNumber,
                    F2DossierNumber = dossier.F2DossierNumber,
                    IncludedInIgnoredFilter = ignoreFilters != null && ignoreFilters.IsDossierIgnored(dossier.Title),
                    IgnoreEndorsements = ignoreEndorsements,
                    IgnoreRequisitions = ignoreRequisitions
                };

                // Sender, receivers and document type are filled only for Excel, so they stay
                // unset on the PDF report's dossier DTOs.
                if (isPublicDisclosureForExcel) // override and expect more for the excel
                {
                    dossierDto.From = dossier.SenderName;
                    dossierDto.To = dossier.ReceiverNames;
                    dossierDto.DocumentType = dossier.DocumentType;
                }

                // documents
                var documentDTOs = new List<PublicDisclosureDocumentDTO>();
                var subnodes = this.F2DossierHandler.GetSubNodesForF2Dossier(dossier.NodeId, true, PublicDisclosureAppSettings.IncludeApprovalProcessDocument);
                // Empty dossier documents are only dropped when the setting is on and the dossier
                // has neither a mail send date nor a mail received date, so documents on sent or
                // received mail are kept.
                var excludeEmptyDossierDocuments = PublicDisclosureAppSettings.ExcludeEmptyDossierDocuments && dossier.MailSendDate == null && dossier.MailReceivedDate == null;

                var documents = this.F2DossierHandler.GetDocumentsForF2Dossier(dossier.NodeId, PublicDisclosureAppSettings.IncludeApprovalProcessDocument);
                foreach (var doc in documents)
                {
                    bool isDocumentIgnored = ignoreFilters != null && ignoreFilters.IsDocumentIgnored(doc);
                    bool remove = false;
                    if (excludeEmptyDossierDocuments)
                    {
                        // A document is removed only when its Md5 is one of the known
                        // empty-document hashes and it is of the DossierDocument type. If no title
                        // setting exists, any title qualifies; otherwise its title must also be
                        // one of the configured titles.
                        if (this.EmptyDossierDocumentMd5s.Contains(doc.Md5) && doc.F2DocumentType == F2DocumentType.DossierDocument)
                            if (!HasEmptyDossierDocumentTitleSetting || TitlesForEmptyDossierDocuments.Contains(doc.Title))
                                remove = true;
                    }

                    // A document is listed under its own title only if it was not removed and one
                    // of the sub-nodes holds a document with the same node id. Anything else falls
                    // through to the attached-dossier check below.
                    if (!remove && subnodes.FirstOrDefault(s => s.Document != null && s.Document.NodeId == doc.NodeId) != null)
                        documentDTOs.Add(new PublicDisclosureDocumentDTO { NodeId = doc.NodeId, Title = doc.Title, FileExtension = doc.FileExtension, IncludedInIgnoreFilter = isDocumentIgnored });
                    else
                    {
                        // This branch is also reached by a removed document, so it is still listed
                        // if its parent is an attached dossier. A document that matches neither a
                        // direct sub-node nor an attached dossier is left out of the report.
                        var dossierSubNode = subnodes.FirstOrDefault(s => s.AttachedDossier != null && s.AttachedDossier.NodeId == doc.parentId);
                        if (dossierSubNode != null)
                        {
                            // The attached dossier's id number is appended to the title so the
                            // reader can see which attached dossier the document came from.
                            var attachedDossierId = dossierSubNode.AttachedDossier.AttachedDossierIdNr.ToString();
                            documentDTOs.Add(new PublicDisclosureDocumentDTO
                            {
                                NodeId = doc.NodeId,
                                Title = doc.Title + " " + @_("(from attached dossier with id no. {0})", attachedDossierId),
                                FileExtension = doc.FileExtension,
                                IncludedInIgnoreFilter = isDocumentIgnored
                            });
                        }
                    }
                }
                dossierDto.Documents = documentDTOs.ToArray();

                var remarks = new List<Product.F2.Common.PublicDisclosure.PublicDisclosureRemarkDTO>();
                var endorsements = EndorsementService.GetEndorsementsForNode(dossier.NodeId);
                foreach (var endorsement in endorsements)
                {
                    // An endorsement counts as seen as soon as it has any SeenDate.
                    remarks.Add(new PublicDisclosureRemarkDTO() { Id = endorsement.Id, Description = endorsement.Description, IsSeen = (endorsement.SeenDate != null) });
                }
                dossierDto.Remarks = remarks.ToArray();

                // The PDF report loads the dossier's requisitions; Excel skips the lookup.
                if (!isPublicDisclosureForExcel) // for excel, set dossierDTO.Requisitions = empty list
                {
                    var requisitionDTOs = new List<PublicDisclosureRequisitionDTO>();
                    var requisitions = RequisitionService.GetRequisitionDTOsForDossier(dossier.NodeId);
                    foreach (var requisition in requisitions)
                    {
                        requisitionDTOs
                            .Add(new PublicDisclosureRequisitionDTO()
                            {
                                Id = requisition.Id,
                                Description = requisition.Description,
                                Receiver = requisition.ReceiverUserName,
                                Deadline = requisition.Deadline,
                                InternalDeadline = requisition.InternalDeadline,
                                Status = requisition.Status
                            });
                    }

                    dossierDto.Requisitions = requisitionDTOs.ToArray();
                }
                else
                {
                    // Excel gets an empty array rather than null, so callers can enumerate
                    // Requisitions without a null check.
                    dossierDto.Requisitions = Array.Empty<PublicDisclosureRequisitionDTO>(); // empty list for excel
                }

                dossierDtoList.Add(dossierDto);
            }

            // Dossiers that were found and ids that failed are returned side by side; the same id
            // cannot end up in both lists.
            return new PublicDisclosureDTO
            {
                Dossiers = dossierDtoList.ToArray(),
                FailedDossierNodeIds = dossierIdList.ToArray()
            };
        }
        #endregion

        /// <summary>
        /// Gets the information for the Excel version of the public disclosure report and refers to GetInfoForPublicDisclosure(GetInfoForPublicDisclosureArgs args)
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public PublicDisclosureDTO GetInfoForPublicDisclosureExcel(GetInfoForPublicDisclosureArgs args) => GetInfoForPublicDisclosure(args, isPublicDisclosureForExcel: true);

        #region CreateNewPDFDocumentVersion - Creates a new version of the Public Disclosure PDF document
        /// <summary>
        /// Creates a new version of the Public Disclosure PDF document on a Case containing a Public Disclosure.
        /// Also the Title will be updated.
        /// </summary>
        public FullPublicDisclosureDTO CreateNewPDFDocumentVersion(CreateNewPDFDocumentVersionArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();

            // Check if the user has write access to the case
            HasWriteAccessToCase(args.CaseNodeId);

            // The creation is logged against the case and the new PDF's title before the document
            // version is uploaded.
            LogDB.WriteNewPDFForPublicDisclosureDossierItemCreated(CurrentUserInfo, args.CaseNodeId, args.PDFDocument.Title);

            // Create the document
            DocHandler.CreateUploadedDocumentVersion(args.PDFDocument, args.FileGuid, args.Md5, CurrentUserInfo);

            // The disclosure is reloaded from the case so the returned DTO includes the new PDF
            // version.
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs() { CaseNodeId = args.CaseNodeId });
        }
        #endregion

        #region NewEmptyPublicDisclosureForGDPR - Creates a new empty PublicDisclosure for GDPR
        /// <summary>
        /// Creates a new PublicDisclosure for GDPR on an already existing case.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public FullPublicDisclosureDTO NewEmptyPublicDisclosureForGDPR(NewEmptyPublicDisclosureArgs args)
        {
            Condition.Requires(args, nameof(args));

            // The two executors run in order: the first creates the case and the second builds the
            // disclosure on that case's node id, using the result the first one returned.
            var executorResult = this.NewEmptyPublicDisclosure_CaseCreatingExecutor(args);
            executorResult = this.NewEmptyPublicDisclosure_MainExecutor(executorResult);

            // Whenever a case creation result is present, a warning is logged because the case's
            // pending task guide initialization script is not run here.
            if (executorResult.CreateCaseResult != null)
                Logger.Warn("Not implemented: The public disclosure on case " + executorResult.CreateCaseResult?.Case?.F2CaseNumber
                                + " has a task guide with initialization script that has not been executed");

            return executorResult.Result;
        }
        #endregion

        /// <summary>
        /// Creates a new case
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public PrivaVia.Product.F2.Common.CaseCreatingChainResult<NewEmptyPublicDisclosureArgs, FullPublicDisclosureDTO> NewEmptyPublicDisclosure_CaseCreatingExecutor(NewEmptyPublicDisclosureArgs args)
        {
            Condition.Requires(args, nameof(args));

            // The case is created with its task guide scripts left pending; this method does not
            // run them.
            var createCaseResult = CaseService.Instance.CreateCaseWithPendingTaskGuideScripts(args.CreateCaseArgs);
            
            return new CaseCreatingChainResult<NewEmptyPublicDisclosureArgs, FullPublicDisclosureDTO>(args, createCaseResult);
        }

        /// <summary>
        /// Executing the core service method: NewPublicDisclosure
        /// </summary>
        /// <param name="chainResult"></param>
        /// <returns></returns>
        public PrivaVia.Product.F2.Common.CaseCreatingChainResult<NewEmptyPublicDisclosureArgs, FullPublicDisclosureDTO> NewEmptyPublicDisclosure_MainExecutor(CaseCreatingChainResult<NewEmptyPublicDisclosureArgs, FullPublicDisclosureDTO> chainResult)
        {
            // The chain result must carry a created case; its node id becomes the case the new
            // disclosure is attached to.
            var caseNodeId = chainResult.CreateCaseResult.Case.NodeId;

            // The disclosure itself is built by NewPublicDisclosure, so its license check,
            // write-access check and logging all apply on this path too.
            chainResult.Result = NewPublicDisclosure(new NewPublicDisclosureArgs
            {
                Case_NodeId = caseNodeId,
                Dossiers = chainResult.Args.Dossiers,
                IsPersonalDataDisclosure = chainResult.Args.IsPersonalDataDisclosure,
                IncludedDocumentNodeIds = chainResult.Args.IncludedDocumentNodeIds
            });

            return chainResult;
        }

        #region NewPublicDisclosure - Creates a new PublicDisclosure on an already existing case.
        /// <summary>
        /// Creates a new PublicDisclosure on an already existing case.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public FullPublicDisclosureDTO NewPublicDisclosure(NewPublicDisclosureArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();

            // Check if the user has write access to the case
            HasWriteAccessToCase(args.Case_NodeId);

            LogDB.WriteNewPublicDisclosureCreated(CurrentUserInfo, args.Case_NodeId);

            // The same timestamp and user id are stamped on the new disclosure as its creation
            // data.
            var utcNow = DateTimeUtility.GetPrivaViaNow();
            var userCreated = UserHandler.GetUserId(CurrentUserInfo);

            // Create the public disclosure object with validation of the name
            var publicDisclosure = new PublicDisclosure(args.Case_NodeId,
                PublicDisclosureAppSettings.CreateNewDossierForPublicDisclosure,
                PublicDisclosureAppSettings.RemoveUnwantedFilesCheckBoxIsChecked,
                PublicDisclosureAppSettings.PDFContentToInclude,
                @_("Public disclosure report title"),
                PublicDisclosureAppSettings.SortProperty,
                PublicDisclosureAppSettings.SortDirection,
                PublicDisclosureAppSettings.SeperateCasesIsChecked,
                PublicDisclosureAppSettings.RemoveDuplicateDocumentsIsChecked,
                null,
                utcNow, userCreated);

            PublicDisclosure createdPublicDisclosure = PublicDisclosureHandler.Save(publicDisclosure);

            // inDossiers refers to the same list as args.Dossiers, so when AddDossiersFromCaseToPD
            // is set the case's own dossiers are appended to the caller's list.
            List<PublicDisclosureDossierArgs> inDossiers = args.Dossiers;
            if (args.AddDossiersFromCaseToPD)
                inDossiers.AddRange(F2DossierHandler.GetF2CaseDossiers(args.Case_NodeId, null, int.MaxValue)
                    .Select(d => new PublicDisclosureDossierArgs { Dossier_NodeId = d.NodeId }).ToList());

            FullPublicDisclosureDTO result = null;
            // Add dossiers to PD, which includes documents, remarks and requisitions
            result = AddDossiersToPublicDisclosure(new AddDossiersToPublicDisclosureArgs { CaseNodeId = args.Case_NodeId, Dossiers = inDossiers, IsPersonalDataDisclosure = args.IsPersonalDataDisclosure, IncludedDocumentNodeIds = args.IncludedDocumentNodeIds }, true);

            // If adding dossiers gives no result, the disclosure is read back from the case so a
            // DTO is still returned.
            if (result == null) result = GetFullPublicDisclosure(new GetFullPublicDisclosureArgs() { CaseNodeId = args.Case_NodeId });
            return result;
        }
        #endregion

        #region SavePublicDisclosureContentSettings - Saves content settings and returns FullPublicDisclosureDTO with the new PDF
        /// <summary>
        /// Saves the public disclosure's content settings as well as title and updates latest PDF name. Returns a FullPublicDisclosureDTO containing PDF information
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public FullPublicDisclosureDTO SavePublicDisclosureContentSettings(SavePublicDisclosureContentSettingsArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            // Check if the user has write access to the case
            HasWriteAccessToCase(args.CaseNodeId);
            LogDB.WritePublicDisclosureContentSettingsSaved(CurrentUserInfo, args.CaseNodeId);

            var utcNow = DateTimeUtility.GetPrivaViaNow();
            var userCreated = UserHandler.GetUserId(CurrentUserInfo);

            // The stored disclosure is loaded so its LastUpdated value can be compared with the
            // one the client last saw.
            var publicDisclosure = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);

            // Optimistic concurrency check: if anyone saved the disclosure after the client read
            // it, the timestamps differ and the save is refused.
            if (publicDisclosure.LastUpdated != args.LastUpdated)
            {
                var lastUpdatedUser = EsdhPartyHandler.GetPartyFromPartyRegistry(publicDisclosure.LastUpdatedBy_UserId, CurrentUserInfo);
                // When the last updating user is not found in the party registry, the message
                // leaves out the user's name.
                if (lastUpdatedUser == null)
                    throw new UpdatedByAnotherUserException(@_("You cannot remove the dossier as the public disclosure has been altered by another user"));

                throw new UpdatedByAnotherUserException(@_("You cannot remove the dossier as the public disclosure has been altered by {0}", lastUpdatedUser.DisplayTitle));
            }

            // Every content setting, the title and the template are overwritten from args, and the
            // time and user are recorded as the latest update.
            publicDisclosure.SetContentSettings(args.CreateNewDossierForPublicDisclosure, args.RemoveUnwantedContent, args.IncludedContent, args.DossierTitle, args.SortProperty, args.SortDirection, args.SeperateCases, args.RemoveDuplicateDocuments, args.Template, utcNow, userCreated );

            // Save the public disclosure
            PublicDisclosureHandler.Save(publicDisclosure);

            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs() { CaseNodeId = args.CaseNodeId });
        }
        #endregion

        #region ImportPublicDisclosure - Copies PublicDisclosure items from specificed case to current case


        /// <summary>
        /// Take all the dossiers and documents belonging to the pdf of the entered case. Then copy both the dossiers and documents for use in a pdf
        /// </summary>
        /// <param name="args">Contains the nodeId's of the copying case, and the case to be imported</param>
        /// <returns>A full DTO of the items in the pdf for the copying case </returns>
        public FullPublicDisclosureDTO ImportPublicDisclosure(ImportPublicDisclosureArgs args)
        {

            Condition.Requires(args, nameof(args));
            VerifyLicense();

            // Check if the user has write access to the case
            HasWriteAccessToCase(args.CaseNodeId);
            // Get ids of elements in current PD
            var currentPublicDisclosure = this.PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            // Dossiers already on the target disclosure; their F2 node ids decide which source
            // dossiers are skipped.
            var currentDossiers = this.PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(currentPublicDisclosure.Id);

            // The source case is read only so the import can be logged against it at the end.
            var caseToImportFrom = CaseService.Instance.Read(args.ImportCaseNodeId, false, false);

            var publicDisclosureToImportFrom = this.PublicDisclosureHandler.GetFromCaseNodeId(args.ImportCaseNodeId);

            var dossiers = this.PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(publicDisclosureToImportFrom.Id);

            // Documents, requisitions and endorsements are all loaded for every source disclosure
            // dossier by the disclosure dossier ids, not the F2 node ids, and handed to the copy
            // step as whole lists.
            var documents = this.PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosure(dossiers.Select(d => d.Id).ToList());
            var requisitions = this.PublicDisclosureRequisitionHandler.GetRequisitionsForPublicDisclosure(dossiers.Select(d => d.Id).ToList());
            var endorsements = this.PublicDisclosureEndorsementHandler.GetEndorsementsForPublicDisclosure(dossiers.Select(d => d.Id).ToList());

            // Fetching relevant F2 informations for filtering
            var dossierNodeIds = dossiers.Select(d => d.Dossier_NodeId).ToList();
            // The second argument names the column the ids are matched against: parent ids here,
            // to fetch the documents in the source dossiers, and node ids below, to fetch the PDF
            // documents themselves.
            var documentInfosFromDossier = GetDocumentInfosFromIds(dossierNodeIds, "n.parentId", false);
            var dossierNodeIdsInCurrentPublicDisclosure = currentDossiers.Select(d => d.Dossier_NodeId).ToList();
            var documentInfosFromCurrentDossiers = GetDocumentInfosFromIds(dossierNodeIdsInCurrentPublicDisclosure, "n.parentId", false);
            var pdfDocumentNodeIds = documents.Select(d => d.PDF_NodeId).ToList();
            var pdfDocumentInfos = GetDocumentInfosFromIds(pdfDocumentNodeIds, "d.nodeId", false);

            // Duplicate detection is prepared once from the documents of both the target and
            // source dossiers; its two results are passed unchanged to every copy call.
            var duplicateDocument = this.InitializeDuplicateRetrieval(documentInfosFromCurrentDossiers, documentInfosFromDossier, currentDossiers);

            var md5AndExtension = duplicateDocument.Item1;
            var documentsWithDuplicates = duplicateDocument.Item2;

            // Makes a list of dossiers that already exists in PD
            var dossiersAlreadyOnPublicDisclosure = new List<F2Dossier>();
            // Each source dossier is either copied or collected as a duplicate. The check runs
            // after the loop, so dossiers that are not present have already been passed to
            // CopyPublicDisclosureElements before either exception below is thrown.
            foreach (var dossier in dossiers)
            {
                // Already-present dossiers are read back from F2 for their title and number; a
                // null read is shown as an inaccessible dossier in the message.
                if (dossierNodeIdsInCurrentPublicDisclosure.Contains(dossier.Dossier_NodeId))
                    dossiersAlreadyOnPublicDisclosure.Add(this.F2DossierHandler.Read(dossier.Dossier_NodeId));
                else
                {
                    this.CopyPublicDisclosureElements(args.CaseNodeId,
                        currentPublicDisclosure.Id,
                        dossier,
                        documents,
                        requisitions,
                        endorsements,
                        md5AndExtension,
                        documentsWithDuplicates,
                        documentInfosFromDossier,
                        pdfDocumentInfos);
                }
            }

            // Returns all dossiers that already existed in the public disclosure
            if (dossiersAlreadyOnPublicDisclosure.Any())
            {
                var exceptionMessage = this.MakeExceptionMessageFromDossiers(dossiersAlreadyOnPublicDisclosure);
                // If every source dossier was already present, for example 3 of 3, nothing was
                // copied and a ValidationException is thrown. With 1 of 3 present, the user is
                // asked to confirm unless args.overrideMD5 already equals the MD5 of this exact
                // message.
                if (dossiersAlreadyOnPublicDisclosure.Count == dossiers.Count)
                    throw new ValidationException(exceptionMessage);
                else if (args.overrideMD5 != MD5.CalculateMD5String(exceptionMessage))
                {
                    // The message's MD5 is sent to the client; sending it back as overrideMD5 on a
                    // second call confirms the import. A change in the duplicate list changes the
                    // hash, so the user is asked again.
                    throw new UserInteractionException(exceptionMessage)
                    {
                        MD5 = MD5.CalculateMD5String(exceptionMessage),
                    };
                }
            }
            // The import is logged only after the duplicate checks pass, so a run that ends in
            // either exception writes no import log entry.
            LogDB.WritePublicDisclosureImported(CurrentUserInfo, args.CaseNodeId, caseToImportFrom);

            // Return the fullpublicdisclosuredto
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs() { CaseNodeId = args.CaseNodeId });

        }

        #endregion


        #region Helper Methods

        /// <summary>
        /// Builds the duplicate message: a localized header and blank line, then one entry per
        /// dossier joined with newlines, with no special format for the last item.
        /// </summary>
        private string MakeExceptionMessageFromDossiers(List<F2Dossier> dossiers)
        {
            // Combines a header message with the dossiers that were not copied in
            var initialMessage = @_("The following dossiers are already included on the public disclosure:") + "\n\n";
            var lastItemFormat = "";
            var seperator = "\n";
            var titlesOnly = dossiers.Select(d => MakeDossierTitleAndDocumentNumber(d)).ToArray();
            return StringUtility.Utility.SmartJoin(initialMessage, lastItemFormat, seperator, titlesOnly);
        }

        /// <summary>
        /// A null dossier, which is what F2DossierHandler.Read gave back, is shown with a fixed "no
        /// access" text instead of a title and document number.
        /// </summary>
        private string MakeDossierTitleAndDocumentNumber(F2Dossier dossier)
        {
            return dossier == null ? @_("Dossier that you do not have access to") : @_("{0} (dossier id: {1})", dossier.Title, dossier.DocumentNumber);
        }
        #endregion
    }
}
