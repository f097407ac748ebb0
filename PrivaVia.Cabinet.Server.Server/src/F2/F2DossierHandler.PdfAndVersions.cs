/*
 * Builds printable PDFs of a dossier and manages dossier versions. GetF2ManagerPdf writes the
 * approval page and each document's PDF to temporary files, concatenates them with bookmark titles
 * and returns the result as a temp document. CreateDossierPdf instead hands the work to
 * F2HtmlTemplateHandler through a build delegate. DocumentsReadyForPdf and HasCheckedOutDocuments
 * are read-only checks on a dossier's child documents, and the BlockOperationBecauseCaseIsClosed
 * overloads decide whether a closed parent case forbids an operation. CreateNewDossierVersion
 * saves a non-active copy of the active dossier as the old version. ActivatePreviousVersion first
 * takes such a snapshot, then overwrites the active dossier with an older version's content.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using PrivaVia.Authenticate.Client;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents;
using PrivaVia.Cabinet.Server.Server.Endorsement;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.F2Manager;
using PrivaVia.Cabinet.Server.Server.History;
using PrivaVia.CMail;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Logging;
using PrivaVia.Mail;
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.PdfSharp.Wrapping;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.Endorsements;
using PrivaVia.Product.F2.Common.F2Manager;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Windows.FileHandling;
using PrivaVia.Cabinet.Server.Server.Endorsement;
using PrivaVia.Cabinet.Server.Server.Extensions;
using CuttingEdge.Conditions;
using OutputManager.Messages;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// This class handles reading, writing and updating documents in the database
    /// </summary>
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        /// <summary>
        /// Builds the dossier pdf from an ordered list of combined pdfs 
        /// </summary>
        /// <param name="dossierTitle">Dossier title</param>
        /// <param name="dossierNodeId">The dossier Node id</param>
        /// <param name="titlesForDocumentsWithoutPDF">bookmarks to be appended to pdf</param>
        /// <returns></returns>
        public Guid GetF2ManagerPdf(string dossierTitle, long dossierNodeId, out List<string> titlesForDocumentsWithoutPDF)
        {
            // Holds the temp file paths in the order they are concatenated.
            // titlesForDocumentsWithPDF grows in step with it, one title per path, so the titles
            // line up with the files when they become bookmarks.
            List<string> updatedVersionDocumentList = new List<string>();
            titlesForDocumentsWithoutPDF = new List<string>();
            List<string> titlesForDocumentsWithPDF = new List<string>();
            // Reused for each temporary file. Only the paths collected in
            // updatedVersionDocumentList are used later, for concatenation and cleanup.
            TemporaryFile file = null;
            byte[] readbytes = null;

            // The application setting decides whether approval process documents are returned in
            // the document list.
            var documentList=
                GetDocumentsForF2Dossier(dossierNodeId, (bool)F2ManagerAppSettings.IncludeApprovalProcessDocumentSeperately);

            // Adding the approval page
            ApprovalProcessPdf approvalProcessPdf = ApprovalProcessService.GetApprovalProcessPdfForDossier(new GetApprovalProcessPdfForDossierArgs() { DossierNodeId = dossierNodeId });
            // The approval page is added only when the service returned content. Because it is
            // added before the loop, it is always the first file and the first bookmark.
            if (approvalProcessPdf.ApprovalProcessPdfContent != null)
            {
                file = new TemporaryFile(F2GeneralServerAppSettings.TmpDir, "", false);
                file.WriteAllBytes(approvalProcessPdf.ApprovalProcessPdfContent);
                updatedVersionDocumentList.Add(file.FilePath);
                titlesForDocumentsWithPDF.Add(_("Approval page"));
            }


            // Sorting on a bool puts false before true, so DossierDocument entries come first and
            // all other types follow. The ordering is stable, so each group keeps the order
            // GetDocumentsForF2Dossier returned. For example, the types Other, DossierDocument,
            // Other come out as DossierDocument, Other, Other.
            foreach (Document document in from dk in documentList orderby dk.F2DocumentType != F2DocumentType.DossierDocument select dk)
            {
                byte[] readBytesInternal = null;
                string contentType = null;
                try
                {
                     // The extension check is an exact string match. Documents stored as ".pdf"
                     // are read as they are, and every other document goes through a PDF
                     // transformation looked up by DocumentId rather than NodeId.
                     if (document.FileExtension == ".pdf")
                        DocHandler.GetDocumentUnLogged(out readBytesInternal, out contentType, document.NodeId, -1, true, CurrentUserInfo, false);
                    else
                        DocHandler.GetPdfTransformation(out readBytesInternal, out contentType, document.DocumentId, CurrentUserInfo);

                    // When no bytes come back, no temp file is created and the title goes to the
                    // out list. The caller can then report it separately from the bookmarks.
                    if (readBytesInternal == null)
                    {
                        logger.Error(string.Format("Unable to extract the contents of the document with node ID: {0}", document.NodeId));
                        titlesForDocumentsWithoutPDF.Add(document.Title);
                        continue;
                    }

                    // The title is recorded before the file is written further down. This keeps
                    // the title list the same length and order as the path list.
                    titlesForDocumentsWithPDF.Add(document.Title);
                    
                }
                catch (AccessToDocumentDeniedException)
                {
                    // Access denied is handled the same way as missing content: the error is
                    // logged and the title is moved to the out list. Any other exception from the
                    // document handler leaves the method.
                    logger.Error(string.Format("Unable to read the document with node ID: {0} - Access was denied", document.NodeId));
                    titlesForDocumentsWithoutPDF.Add(document.Title);
                    continue;
                }

                // Reached only when bytes were read. The temp file path is added after the title,
                // keeping the two lists paired.
                file = new TemporaryFile(F2GeneralServerAppSettings.TmpDir, "", false);
                file.WriteAllBytes(readBytesInternal);
                updatedVersionDocumentList.Add(file.FilePath);
            }
            

            // Output file that the concatenator fills with the combined PDF.
            TemporaryFile finalPdfFile = new TemporaryFile(F2GeneralServerAppSettings.TmpDir, "", false);


            // Define the Pdf library used to concatenate pdf files
            var engine = UsePdfSharpToConcatenateFiles ? PdfEngine.PdfSharp : PdfEngine.iTextSharp;

            // Concatenate pdf files
            PdfHandlerFactory.GetConcatenator(engine).ConcatenatePDFFiles(finalPdfFile, updatedVersionDocumentList, titlesForDocumentsWithPDF);

            // The result is read into memory before cleanup, because the final file is deleted
            // just below.
            readbytes = finalPdfFile.ReadAllBytes();

            //Clean-up 
            try
            {
                // A single try covers every delete, so the first delete that throws skips the
                // remaining ones. The error is only logged and does not affect the returned
                // result.
                foreach (string fileInCollection in updatedVersionDocumentList)
                {
                    File.Delete(fileInCollection);
                }

                File.Delete(finalPdfFile.FilePath);
            }
            catch (Exception exception)
            {
                logger.ErrorFormat("Error in deleting temporaryfile: {0}, not critical...", exception);
            }

            // The combined bytes are stored as a temp document, and its Guid is what the caller
            // uses to fetch the PDF.
            return TempDocumentsHandler.CreateTempDocument(readbytes);
        }

        /// <summary> Creates a dossier pdf and stores it in the temp folder </summary>
        /// <returns> Guid for the pdf </returns>
        public Guid CreateDossierPdf(CreateF2DossierPdfArgs args)
        {
			// CuttingEdge.Conditions throws an ArgumentNullException when args is null.
			Condition.Requires(args).IsNotNull();

            var document = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId);
            document.Name = document.Title = args.FileName;
            document.FileExtension = ".pdf";
            document.F2DocumentType = F2DocumentType.Other;

            // A null DocumentsInfo is passed on as a null list. This entry point always asks for
            // documents and headers from the user setting and uses the default DossierPdf template
            // type.
            var fileBytes = CreateDossierPdf(args.DossierNodeId, args.DocumentsInfo?.ToList(), args.IncludeMetaDataPage, args.IncludeApprovalPage, includeApprovalProcessDocument: args.IncludeApprovalProcessDocument, includeDocumentsAndHeadersFromUserSetting: true);

            // Only the generated bytes are stored. The caller gets the Guid of that temp document.
            return TempDocumentsHandler.CreateTempDocument(fileBytes);
        }


        /// <summary>
        /// One F2HtmlTemplateHandler both builds the delegate and writes the PDF, so the delegate
        /// calls back into the handler instance that drives it.
        /// </summary>
        public byte[] CreateDossierPdf(long dossierNodeId, List<DossierPdfDocumentInfoDTO> documentsInfo,
            bool includeMetaDataPage, bool includeApprovalPageIfApplicable = true,
            F2HtmlTemplateHandler.MetadataTemplateType templateType = F2HtmlTemplateHandler.MetadataTemplateType.DossierPdf,
            bool includeApprovalProcessDocument = false, bool includeDocumentsAndHeadersFromUserSetting = false)
        {
            F2HtmlTemplateHandler templatehandler = new F2HtmlTemplateHandler(this);
            var buildPdfHandler = GetBuildDossierPdfAsBuildPdfHandler(documentsInfo, includeMetaDataPage, templateType, templatehandler, includeApprovalProcessDocument, includeDocumentsAndHeadersFromUserSetting);
            return templatehandler.WriteDossierPdfToByteArray(dossierNodeId, buildPdfHandler, documentsInfo, includeMetaDataPage, includeApprovalPageIfApplicable, includeApprovalProcessDocument, includeDocumentsAndHeadersFromUserSetting);
        }

        /// <summary>
        /// The returned delegate closes over documentsInfo, the flags, the template type and the
        /// handler. It takes the dossier, destination path and password-protected ids from its
        /// caller, but passes the captured documentsInfo to BuildDossierPdf, not its own third
        /// argument.
        /// </summary>
        public static F2HtmlTemplateHandler.BuildPdfHandler GetBuildDossierPdfAsBuildPdfHandler(List<DossierPdfDocumentInfoDTO> documentsInfo,
            bool includeMetaDataPage, F2HtmlTemplateHandler.MetadataTemplateType templateType, F2HtmlTemplateHandler templatehandler,
            bool includeApprovalProcessDocument, bool includeDocumentsAndHeadersFromUserSetting)
        {
            return (dossier, destinationpath, documentsInfo2, passwordProtectedDocIds) => {
                templatehandler.BuildDossierPdf(dossier, destinationpath, documentsInfo, passwordProtectedDocIds, includeMetaDataPage, includeApprovalProcessDocument, includeDocumentsAndHeadersFromUserSetting, templateType);
            };
        }

        /// <summary>
        /// Returns a readable summary of child documents whose PDF is not ready. An empty string
        /// means none were found under construction or failed.
        /// </summary>
        public string DocumentsReadyForPdf(long dossierNodeId)
        {
            var dossier = Read(dossierNodeId, false);

            List<string> inProgressDocumentTitles = new List<string>();
            List<string> errorDocumentTitles = new List<string>();
            var approvalProcess = new ApprovalProcess.ApprovalProcessHandler().GetApprovalProcessByNodeId(dossierNodeId);
            // An approval process counts as in use only if one exists and has no cancelled date.
            bool approvalProcessInUse = approvalProcess != null && !approvalProcess.CancelledDate.HasValue;

            foreach (var child in DocHandler.GetNoneHiddenChildrenDocuments(dossier.NodeId, true, CurrentUserInfo))
            {
                // Approval process documents are ignored when no active approval process exists,
                // so a leftover document of a cancelled process does not hold up the report.
                if (child.F2DocumentType == F2DocumentType.ApprovalProcessDocument && !approvalProcessInUse)
                {
                    continue;
                }
                // Only the two under-construction states are reported. Any other PdfStatus counts
                // as ready.
                if (child.PdfStatus == PdfStatusType.UnderConstruction)
                    inProgressDocumentTitles.Add(child.Title);
                else if (child.PdfStatus == PdfStatusType.UnderConstructionFailed)
                    errorDocumentTitles.Add(child.Title);
            }

            // For example, two documents A and B in progress give "2 document(s) where the
            // pdf-version is under construction:" followed by A and B on indented lines, then two
            // line breaks. The failed section, if any, follows in the same form.
            StringBuilder sb = new StringBuilder();
            if (inProgressDocumentTitles.Count > 0)
                sb.Append(_("{0} document(s) where the pdf-version is under construction:\n   {1}",
                            inProgressDocumentTitles.Count,
                            String.Join("\n   ", inProgressDocumentTitles))).
                    AppendLine().AppendLine();

            if (errorDocumentTitles.Count > 0)
                sb.Append(_("{0} document(s) where pdf construction failed:\n   {1}",
                            errorDocumentTitles.Count,
                            String.Join("\n   ", errorDocumentTitles))).
                    AppendLine().AppendLine();


            return sb.ToString();
        }


        /// <summary>
        /// Returns true as soon as one child document has at least one editor registered under its
        /// document lock key. It returns false for a dossier with no children.
        /// </summary>
        public bool HasCheckedOutDocuments(long dossierNodeId)
        {
            var children =
                new List<Document>(DocHandler.GetChildrenDocuments(dossierNodeId,
                                                                   true,
                                                                   false,
                                                                   CurrentUserInfo));

            foreach (Document child in children)
            {
                List<F2ConcurrentEditorInfo> editors =
                    DocumentEditorsHandler.GetAllDocumentEditors(NodeBase.DocumentLockKey(child.NodeId),
                                                                 CurrentUserInfo);

                if (editors.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The public overloads pass the dossier's parentId as the case node id. The private
        /// overloads below read that case.
        /// </summary>
        public bool BlockOperationBecauseCaseIsClosed(F2Dossier dossier)
        {
            return BlockOperationBecauseCaseIsClosed(dossier.parentId);
        }

        public bool BlockOperationBecauseCaseIsClosed(F2Dossier dossier, out string f2CaseNumber)
        {
            return BlockOperationBecauseCaseIsClosed(dossier.parentId, out f2CaseNumber);
        }

        private bool BlockOperationBecauseCaseIsClosed(long caseNodeId)
        {
            string f2CaseNumber;
            return BlockOperationBecauseCaseIsClosed(caseNodeId, out f2CaseNumber);
        }

        /// <summary>
        /// The case is read without node access checks, so the result does not depend on the
        /// current user's rights to the case. f2CaseNumber is null when no case is found.
        /// </summary>
        private bool BlockOperationBecauseCaseIsClosed(long caseNodeId, out string f2CaseNumber)
        {
            F2Case f2case = new CaseHandler().ReadWithoutNodeAccessChecks(caseNodeId, false);
            f2CaseNumber = f2case?.F2CaseNumber;
            return BlockOperationBecauseCaseIsClosed(f2case);
        }

        /// <summary>
        /// Blocks only when all three hold: the case exists, it is Closed, and the case status
        /// semantics are Full. A missing case or any other semantics never blocks.
        /// </summary>
        private bool BlockOperationBecauseCaseIsClosed(F2Case f2case)
        {
            return f2case != null
                   && f2case.Status == CaseBase.CaseStatus.Closed
                   && CaseHandler.CaseStatusSemantics == F2Case.CaseStatusSemantics.Full;
        }

        
        #region New dossier version
        /// <summary>
        /// A missing dossier raises MissingResourceException. A dossier that is not the active
        /// version raises NonCriticalServerException, because new versions are only made from the
        /// active one.
        /// </summary>
        private F2Dossier ReadDossierWithCriticalValidationForCreateNewDossierVersion(long activeDossierNodeId)
        {
            F2Dossier activeDossier = Read(activeDossierNodeId, true);
            if (activeDossier == null)
                throw new MissingResourceException(_("Unknown dossier NodeId {0} - could not create new version.",
                                                     activeDossierNodeId));

            if (!activeDossier.ActiveVersion)
            {
                throw new NonCriticalServerException(_("New version only possible on active version"));
            }
            return activeDossier;
        }

        /// <summary>
        /// Returns null for a dossier that is not on a case, and the case status otherwise. It
        /// throws ValidationException with reason CaseClosed when the closed-case rule blocks, so
        /// the business-logic checks that receive this status are never reached for a blocked case.
        /// </summary>
        private F2Case.CaseStatus? GetCaseStatusForDossier(F2Dossier activeDossier)
        {
            if (activeDossier.IsOnCase)
            {
                F2Case f2case = new CaseHandler().ReadWithoutNodeAccessChecks(activeDossier.parentId, false);
                if (BlockOperationBecauseCaseIsClosed(f2case))
                    throw new ValidationException(DossierErrorReason.CaseClosed,
                                                  _("You cannot create a new version of the dossier '{0}' because it belongs to the case {1} which is closed.",
                                                    activeDossier.Title, f2case.F2CaseNumber));
                return f2case.Status;
            }

            return null;  
        }

        /// <summary>
        /// Returns the active dossier, not the copy. The active node keeps its identity while the
        /// new node keeps a snapshot of it as the older version. With skipValidation set, the
        /// closed-case check and the business-logic check are both skipped.
        /// </summary>
        public F2Dossier CreateNewDossierVersion(long activeDossierNodeId, bool skipValidation = false)
        {
            F2Dossier activeDossier = ReadDossierWithCriticalValidationForCreateNewDossierVersion(activeDossierNodeId);

            if (!skipValidation)
            {

                // GetCaseStatusForDossier is called here, so its closed-case exception can be
                // thrown before CanCreateNewVersion runs.
                var canResult = new ServerDossierBusinessLogic(activeDossier).CanCreateNewVersion(GetCaseStatusForDossier(activeDossier));
                if (!canResult.Can)
                {
                    throw new AccessDeniedException(_("Could not create new dossier version. Error {0}", canResult.Message), localizeMsg: false, showMessageOnClient: true);
                }
            }

            // The copy is created flagged as a new version under construction. Security groups,
            // documents, parties, endorsements and keywords are then copied onto its node before
            // its fields are adjusted and saved.
            var dossierCopy = Create(new F2Dossier(activeDossier)
            {
                Name = activeDossier.Name,
                IsNewVersionUnderConstruction = true
            }, skipValidation, true);

            //Copy security info from active dossier
            NodeAccessHandler.SetNodeSecurityGroups(dossierCopy.NodeId, NodeAccessHandler.GetSecurityGroups(activeDossier.NodeId, false, CurrentUserInfo), activeDossier.AccessInherit, true, false, CurrentUserInfo, true, null, true, true);

            //Duplicate attached documents
            DuplicateDossierDocuments(activeDossierNodeId, dossierCopy.NodeId, false, true, DocumentProvenance.SourceDocuments, skipValidation);

            //Copy parties
            var copyPartiesResult = EsdhPartyHandler.CopyDossierNodeParties(activeDossierNodeId, dossierCopy, false, CurrentUserInfo, null, false, false);

            //Copy endorsements
            CopyEndorsements(activeDossierNodeId, dossierCopy.NodeId);

            //Copy keywords
            new KeyWordHandler().ReplaceKeywordsForNode(activeDossierNodeId, dossierCopy.NodeId);

			// Turns the copy into the non-active version, links it back to the active node through
			// ActiveNodeId, and keeps the original creator and creation date instead of the
			// current user and time.
			CopyDossierFields(dossierCopy, activeDossier);

            // Copy saves the copy and then the active dossier with its next version number.
            var copyArgs = new CopyArgs { activeDossier = activeDossier, activeDossierNodeId = activeDossierNodeId, dossierCopy = dossierCopy, copyPartiesResult = copyPartiesResult, skipValidation = skipValidation };
            if (skipValidation)
            {
                // When validation is skipped, access control is switched off only while Copy
                // saves. The finally block turns both flags back off even if a save throws.
                DisableAccessControlOnUpdates = true;
                devineRights = true;
                try
                {
                    Copy(ref copyArgs);
                }
                finally
                {
                    DisableAccessControlOnUpdates = false;
                    devineRights = false;
                }
                
            }
            else
            {
                Copy(ref copyArgs);
            }

            // Raised only after Copy finished without throwing. It carries the active dossier.
            PrivaVia.Utility.DomainEvents.Raise(new DossierVersionCreatedDomainEvent(CurrentUserInfo, activeDossier));

            return activeDossier;
        }

        /// <summary>
        /// Reads the endorsements of the active node and recreates each one on the target node
        /// without validation. Only description and endorsement types are carried over.
        /// </summary>
        private void CopyEndorsements(long activeDossierNodeId, long copyToNodeId)
        {
            var service = new EndorsementService();
            var endorsementsDTO =
                service.GetEndorsementsDTOForNode(new GetEndorsementsForNodeArgs(activeDossierNodeId), false);
            foreach (var endorsementDTO in endorsementsDTO.Endorsements)
            {
                service.CreateEndorsmentWithoutValidation(new CreateEndorsementArgs(copyToNodeId, endorsementDTO.Description,
                    endorsementDTO.EndorsementTypes));
            }
        }

        /// <summary>
        /// Changes only the in-memory copy. The values are saved later by Copy.
        /// </summary>
        private void CopyDossierFields(F2Dossier copyTo, F2Dossier copyFrom)
        {
            copyTo.ActiveVersion = false;
            copyTo.ActiveNodeId = copyFrom.NodeId;
            copyTo.CreatedByUserId = copyFrom.CreatedByUserId;
            copyTo.CreatedByUserName = copyFrom.CreatedByUserName;
            copyTo.CreatedDate = copyFrom.CreatedDate;
        }

        /// <summary>
        /// Same as CreateNewDossierVersion with validation left on.
        /// </summary>
        public F2Dossier NewDossierVersionBeforeDocumentUpdate(long dossierNodeId)
        {
            return CreateNewDossierVersion(dossierNodeId);
        } 



        /// <summary>
        /// Restores an older version by first snapshotting the current active dossier, then
        /// overwriting the active node's documents, attached dossiers, editable fields and parties
        /// with those of the older version. The older version node itself is left unchanged.
        /// </summary>
        public F2Dossier ActivatePreviousVersion(long previousVersionDossierNodeId)
        {
            // The older version must exist and must not be the active one. Each case raises
            // NonCriticalServerException.
            F2Dossier previousVersionDossier = Read(previousVersionDossierNodeId, true);
            if (previousVersionDossier == null)
            {
                throw new NonCriticalServerException(_("Previous version not found."));
            }
            if (previousVersionDossier.ActiveVersion)
            {
                throw new NonCriticalServerException(_("The selected version is already the active version."));
            }

            // Every non-active version points at its active dossier through ActiveNodeId. The
            // permission check below is made against that active dossier.
            var activeDossier = Read(previousVersionDossier.ActiveNodeId, true);

            var canResult = new ServerDossierBusinessLogic(activeDossier).CanActivatePreviousVersion(GetCaseStatusForDossier(activeDossier));
            if (!canResult.Can)
            {
                throw new AccessDeniedException(_("Could not create new dossier version. Error {0}", canResult.Message), localizeMsg: false, showMessageOnClient: true);
            }

            // Keeps the current state as a new version before it is overwritten. This call
            // validates again, so a closed case or a failing CanCreateNewVersion also stops the
            // restore. It returns the same active node that the rest of the method changes.
            var newActiveDossier = CreateNewDossierVersion(previousVersionDossier.ActiveNodeId);
            var businessLogic = new ServerDossierBusinessLogic(newActiveDossier);

            // Delete docs
            foreach (var child in DocHandler.GetChildrenDocuments(newActiveDossier.NodeId, true, false, CurrentUserInfo))
                DocHandler.DeleteDocument(child.NodeId, CurrentUserInfo);

            // Add docs from previous dossier
            var childDocuments = DocHandler.GetChildrenDocuments(previousVersionDossier.NodeId,
                                                                 true,
                                                                 false,
                                                                 CurrentUserInfo);

            // Walks the older version's documents from last to first and inserts each at the top,
            // which keeps the original order. For A, B, C the inserts are C, then B above it, then
            // A above B, giving A, B, C.
            for (int ix = childDocuments.Length - 1; ix >= 0; ix--)
            {
                //Copy security info from previous version document (childDocuments.NodeId)
                DocHandler.CopyDocumentToNodeInternal(childDocuments[ix], newActiveDossier.NodeId, true, false, true, CurrentUserInfo, NodeHandler.DocumentInsertPosition.Top, true, false);
            }

            
            // Attached dossiers are replaced in the same way: all current ones are deleted, then
            // each one of the older version is copied onto the active node.
            var attachedDossierHandler = new AttachedDossierHandler();
            // Delete attached dossiers
            foreach (var attachedChild in attachedDossierHandler.Read(newActiveDossier.NodeId))
                attachedDossierHandler.Delete(attachedChild.NodeId);

            // Copy attached dossiers
            foreach (var f2PreviousVersionAttachedDossier in attachedDossierHandler.Read(previousVersionDossier.NodeId))
                attachedDossierHandler.Copy(f2PreviousVersionAttachedDossier, newActiveDossier.NodeId);

            int currentUserId = CurrentUserInformation.CurrentUserId;
            
            // copy all if not detained

            if(businessLogic.CanEditTitle())
                newActiveDossier.Title = previousVersionDossier.Title;

            // Each field is copied only if the matching permission allows it, so fields that
            // cannot be edited keep their current values. Some checks are on the business logic
            // and some on the dossier itself.
            if (newActiveDossier.CanEditDeadline())
                newActiveDossier.DeadLine = previousVersionDossier.DeadLine;

            if (businessLogic.CanEditStatus())
                newActiveDossier.Status = previousVersionDossier.Status;

            if (newActiveDossier.CanEditArchived())
                newActiveDossier.Archived = previousVersionDossier.Archived;

            if (newActiveDossier.CanEditAccess())
                newActiveDossier.AccessType = previousVersionDossier.AccessType;

            // Remind date, CPR number and previous case number share the general CanEdit check.
            if (newActiveDossier.CanEdit())
            {
                newActiveDossier.RemindDate = previousVersionDossier.RemindDate;
                newActiveDossier.CprNumber = previousVersionDossier.CprNumber;
                newActiveDossier.PreviousCaseNumber = previousVersionDossier.PreviousCaseNumber;
            }

            // Responsible
            if (businessLogic.CanEditResponsible())
            {
                // Each party setter is told that node access is handled by the caller. The access
                // rights are recomputed once, after all party changes.
                EsdhPartyHandler.SetResponsible(newActiveDossier,
                                                EsdhPartyHandler.GetResponsible(previousVersionDossier.NodeId,
                                                                                CurrentUserInfo),
                                                EsdhPartyHandler.UpdateDossierNodeAccesAction.
                                                    UpdateDossierNodeAccessHandledByMe,
                                                CurrentUserInfo);
            }

            // Sender/To
            if (businessLogic.CanEditTo())
            {
                bool senderChanged;
                // senderChanged is not used after this call.
                EsdhPartyHandler.SetSender(newActiveDossier,
                                           EsdhPartyHandler.GetSender(previousVersionDossier.NodeId, CurrentUserInfo),
                                           EsdhPartyHandler.UpdateDossierNodeAccesAction.
                                               UpdateDossierNodeAccessHandledByMe,
                                           CurrentUserInfo,
                                           out senderChanged);

                EsdhPartyHandler.SetSpecificSender(newActiveDossier,
                                                   EsdhPartyHandler.GetSpecificSender(
                                                       previousVersionDossier.NodeId,
                                                       CurrentUserInfo),
                                                   EsdhPartyHandler.UpdateDossierNodeAccesAction.
                                                       UpdateDossierNodeAccessHandledByMe,
                                                   CurrentUserInfo);
            }

            // Receivers/From
            if (businessLogic.CanEditFrom())
            {
                EsdhPartyHandler.SetReceivers(newActiveDossier,
                                              EsdhPartyHandler.GetReceivers(previousVersionDossier.NodeId,
                                                                            CurrentUserInfo),
                                              EsdhPartyHandler.UpdateDossierNodeAccesAction.
                                                  UpdateDossierNodeAccessHandledByMe,
                                              CurrentUserInfo);

                EsdhPartyHandler.SetSpecificReceivers(newActiveDossier,
                                                      EsdhPartyHandler.GetSpecificReceivers(
                                                          previousVersionDossier.NodeId,
                                                          CurrentUserInfo),
                                                      EsdhPartyHandler.UpdateDossierNodeAccesAction.
                                                          UpdateDossierNodeAccessHandledByMe,
                                                      CurrentUserInfo);
            }

            // CC
            if (businessLogic.CanEditCC())
            {
                EsdhPartyHandler.SetCCList(newActiveDossier,
                                           EsdhPartyHandler.GetCCList(previousVersionDossier.NodeId, CurrentUserInfo),
                                           EsdhPartyHandler.UpdateDossierNodeAccesAction.
                                               UpdateDossierNodeAccessHandledByMe,
                                           CurrentUserInfo);

            }
            // BCC
            if (businessLogic.CanEditBcc())
            {
                EsdhPartyHandler.SetBccList(newActiveDossier,
                                            EsdhPartyHandler.GetBccList(previousVersionDossier.NodeId, CurrentUserInfo),
                                            EsdhPartyHandler.UpdateDossierNodeAccesAction.
                                                UpdateDossierNodeAccessHandledByMe,
                                            CurrentUserInfo);

            }

            // Copy Aktindsigtkontaktperson (i.e. InvolvedParty)
            if (newActiveDossier.CanEdit())
            {
                // These three lists are read from the previous version and written to the new
                // active dossier, so the restored version gets the previous additional case
                // workers, involved parties and additional units.
                EsdhPartyHandler.SetAdditionalCaseWorkers(newActiveDossier, EsdhPartyHandler.GetAdditionalCaseWorkers(previousVersionDossier.NodeId, CurrentUserInfo), EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, false, CurrentUserInfo, false);
                // Involved parties go in the same CanEdit block as the additional case workers and
                // units, and use the same access action.
                EsdhPartyHandler.SetInvolvedParties(newActiveDossier, EsdhPartyHandler.GetInvolvedParties(previousVersionDossier.NodeId, CurrentUserInfo), EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
                EsdhPartyHandler.SetAdditionalUnits(newActiveDossier, EsdhPartyHandler.GetAdditionalUnits(previousVersionDossier.NodeId, CurrentUserInfo), EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, false, CurrentUserInfo, false);
            }
            
            // Recomputes node access once, after all party changes, as the setters above were told
            // to leave it to this step.
            AccessHandler.UpdateDossierNodeAccess(newActiveDossier.NodeId);

            // Takes the DocId of the responsible unit, or null when the dossier has none.
            newActiveDossier.ResponsibleUnitId = EsdhPartyHandler.GetResponsibleUnitWithId(newActiveDossier.NodeId)?.DocId;

            // Saves the copied fields on the active dossier. Documents and parties were already
            // written by their own handlers above.
            UpdateInternal(newActiveDossier, null, null, null, null);

            //Copy extension data
            ExtensionDataHandler.CopyToExistingVersion((int)NodeTypes.EsdhDossier, previousVersionDossierNodeId,
                newActiveDossier.NodeId);

            // Logged as a new dossier version for the active node.
            LogDB.WriteNewDossierVersionCreated(CurrentUserInfo, newActiveDossier.NodeId);
            return newActiveDossier;
        }

        /// <summary>
        /// Looks up the active version of a dossier by document number, limited to the current
        /// user's authority. A user with no AuthorityId gets a ValidationException before any query
        /// runs.
        /// </summary>
        public F2Dossier GetDossierByDocumentNumber(long documentNumber)
        {
            var queryParameters = new Dictionary<string, object>();
            if (!CurrentUserInfo.AuthorityId.HasValue)
            {
                throw new ValidationException(_("Authority have to be specified when retrieving a dossier by Document number"));
            }

            queryParameters["@documentNumber"] = documentNumber;
            queryParameters["@AuthorityId"] = CurrentUserInfo.AuthorityId.Value;
            // The EXISTS clause walks the dossier's node path and keeps the dossier only if some
            // node on that path is the organization folder of the given authority, and that
            // organization's type is marked as an authority.
            var dossiers = dossierHandler.Read(@"    documentnumber=@documentnumber  
                                                       AND F2Dossier.ActiveVersion=1
                                                       AND EXISTS (SELECT 1 FROM (SELECT * FROM dbo.PathToElement(F2dossier.nodeid)) pelements
                                                                        JOIN node ON id=pelements.nodeId
                                                                        JOIN Organization ON organizationFolderNode=node.id AND organizationId=@AuthorityId
                                                                        JOIN organizationType ON organizationType.name=organizationType AND isAuthority=1)", queryParameters);
            // Zero matches return null and one match returns that dossier. More than one match
            // inside an authority raises CriticalException, because document numbers are expected
            // to be unique there.
            if (dossiers.Count > 1)
            {
                throw new CriticalException(string.Format("More than one dossier found with same document number {0} in the authority with id={1}", documentNumber, CurrentUserInfo.AuthorityId));
            }
            return dossiers.Count == 1 ? dossiers[0] : null;
        }
        #endregion

    }
}
