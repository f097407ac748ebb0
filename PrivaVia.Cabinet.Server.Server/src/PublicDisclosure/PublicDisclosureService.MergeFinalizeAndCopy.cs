/*
 * Drives a case's public disclosure through its lifecycle. Starting a merge checks the license,
 * write access and that nobody changed the disclosure since the client read it. It then creates or
 * refreshes the report dossier, opens two progress-tracking mass operations and publishes a merge
 * event on the Rebus bus. Finalizing copies each item's inclusion status from a freshly built DTO
 * onto re-read records, and deletion is refused while dossiers exist. Copying to a new case runs
 * as a two-step chain that creates the case first. GDPR helpers build a parties PDF and toggle
 * read access checks, which must be reset afterwards.
 */
#region

using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.GDPR;
using PrivaVia.Cabinet.Server.Server.MassOperationsStatus;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using PrivaVia.Cabinet.Server.Server.Templates;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.Messages;
using PrivaVia.F2.Messages.PublicDisclosures;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using PushService.Messages;
using System.Collections;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.PublicDisclosure;

#endregion

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure;

public partial class PublicDisclosureService
{
    #region Create message object

    /// <summary>
    /// Input arguments + needed extra info => event. Creates an instance of the message class that is published to start the merge
    /// </summary>
    private PublicDisclosureMergingInitiatedEvent ConvertArgsToEvent(CreateFullPublicDisclosureArgs args,
		long? existingDossierNodeId,
		long dossierNodeIdForCreatedPDFs,
		long dossierDocumentNumberForCreatedPDFs,
		long dossierMassOperationId,
		long massOperationId)
    {
	    // The optional sort and content settings use `?.`, so an argument left null stays null in
	    // the event rather than being converted. The staff id of the current user is stamped as
	    // the requester.
	    return new PublicDisclosureMergingInitiatedEvent
	    {
		    RequestingUserStaffId = CurrentUserInfo.StaffId,
		    // input params
		    CaseNodeId = args.CaseNodeId,
		    CreateNewDossierForPublicDisclosure = args.CreateNewDossierForPublicDisclosure,
		    // generated
		    DossierNodeIdForCreatedPDFs = dossierNodeIdForCreatedPDFs,
		    DossierDocumentNumberForCreatedPDFs = dossierDocumentNumberForCreatedPDFs,
		    DossierTitle = args.DossierTitle,
		    ExistingDossierNodeId = existingDossierNodeId,
		    IncludedContent = args.IncludedContent?.ToAS<MergingIncludedContent?>(),
		    LastUpdated = args.LastUpdated,
		    RemoveDuplicateDocuments = args.RemoveDuplicateDocuments,
		    RemoveUnwantedFiles = args.RemoveUnwantedFiles,
		    SeperateCases = args.SeperateCases,
		    Template = args.Template,
		    SortDirection = args.SortDirection?.ToAS<MergingPublicDisclosureSortDirection?>(),
		    SortProperty = args.SortProperty?.ToAS<MergingPublicDisclosureSortProperties?>(),
		    DossiersMassOperationId = dossierMassOperationId,
		    MassOperationId = massOperationId
	    };
    }
   
    #endregion

    /// <summary>
    ///     Starts merging of the public disclosure: creates or updates the report dossier, starts the mass operations
    ///     that track the progress and publishes the merging event.
    /// </summary>
    public CreatePublicDisclosureResult StartMergeFullPublicDisclosure(CreateFullPublicDisclosureArgs args)
    {
        // The license and write access are checked before anything is read or created, so a
        // rejected call leaves no dossier or mass operation behind.
        VerifyLicense();
        var modificationTime = DateTimeUtility.GetPrivaViaNow();
        var modifyingUserId = UserHandler.GetUserId(CurrentUserInfo); 

        HasWriteAccessToCase(args.CaseNodeId);
        var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);

        // Check if someone has updated the public disclosure since we got it in the UI.
        if (pd.LastUpdated != args.LastUpdated)
        {
            var userParty = EsdhPartyHandler.GetPartyFromPartyRegistry(pd.LastUpdatedBy_UserId, CurrentUserInfo);
            if (userParty == null)
                throw new UpdatedByAnotherUserException(
                    _(
                        "You cannot include on the public disclosure as it has been altered by another user"));
            throw new UpdatedByAnotherUserException(
                _("You cannot include on the public disclosure as it has been altered by {0}",
                    userParty.DisplayTitle));
        }

        // Precedence is argument, then the stored disclosure setting, then the app setting. For
        // example, a null argument and a stored false give false, so the active dossier is reused.
        var createNewDossier = args.CreateNewDossierForPublicDisclosure ?? pd.CreateNewDossierForPublicDisclosure ??
            PublicDisclosureAppSettings.CreateNewDossierForPublicDisclosure;
        // Empty or whitespace-only titles count as missing. The order is argument title, then
        // stored title, then a translated default.
        var titleForReport = !string.IsNullOrWhiteSpace(args.DossierTitle)
            ? args.DossierTitle
            : !string.IsNullOrWhiteSpace(pd.DossierTitle)
                ? pd.DossierTitle
                : _("Public disclosure report title");
        // When a new dossier is wanted, null is passed so UpdateOrCreateDossier can only create.
        // Otherwise the active dossier id is passed, and it may itself be null.
        long? existingDossierNodeId = createNewDossier ? null : pd.ActiveDossier_NodeId;
        var reportDossierNodeId = UpdateOrCreateDossier(
            existingDossierNodeId,
            titleForReport,
            args.CaseNodeId,
            false);

        // The dossier is read back only to obtain its DocumentNumber for the event.
        var reportDossier = F2DossierHandler.Read(reportDossierNodeId);

        // Same precedence as the dossier flag: argument, stored setting, app setting.
        var includedContent = args.IncludedContent ?? pd.IncludedContent ??
            PublicDisclosureAppSettings.PDFContentToInclude;

        // At least one merging operation is always counted.
        var totalMergingOperations = includedContent != default(IncludedContent)
            ? 1
            : pd.NumberOfDocumentsIncluded < 1 ? 1 : pd.NumberOfDocumentsIncluded;
        
        // The first operation is sized by the number of dossiers and the second by
        // totalMergingOperations. Any non-default IncludedContent counts as 1. For the default
        // value, NumberOfDocumentsIncluded is used, raised to 1 when below 1: for example 0
        // documents gives 1 and 5 documents gives 5.
        var masHandler = new MassOperationsStatusHandler();
        var dossiersMassOperationId = masHandler.StartMassOperation("Action 1/2: Preparing dossiers for public disclosure",
            "Action 1/2: Preparing dossiers for public disclosure", pd.NumberOfDossiers, false, 1, 0, CurrentUserInfo);
        var docOperationId = masHandler.StartMassOperation(
            "Action 2/2: Collecting documents for public disclosure",
            "Action 2/2: Collecting documents for public disclosure", totalMergingOperations, false, 1, 0,
            CurrentUserInfo);

        // Both mass operation ids travel in the event so the merging side can report progress
        // against them.
        var mergeEvt = ConvertArgsToEvent(
            args, existingDossierNodeId, reportDossierNodeId,
            reportDossier.DocumentNumber, dossiersMassOperationId, docOperationId);

        // The bus is resolved from the container and the event goes out through Rebus's
        // synchronous API before the ids are returned.
        var f2Bus = ObjectContainer.PrivaViaInstance.Resolve<global::Rebus.Bus.IBus>();
        f2Bus.Advanced.SyncBus.Publish(mergeEvt);

        // Both operation ids are returned so the caller can refer to the two operations started
        // above.
        return new CreatePublicDisclosureResult
        {
            DossiersMassOperationId = dossiersMassOperationId,
            MassOperationId = docOperationId
        };
    }

    /// <summary>
    /// Deletes a disclosure only when no dossiers are attached. Its generated PDF documents are
    /// deleted first, then the disclosure record, and finally the GDPR and party-relation handlers
    /// are told about the removal.
    /// </summary>
    public void DeleteFullPublicDisclosure(DeleteFullPublicDisclosureArgs args)
    {
        // First verify access to case
        CaseService.Instance.VerifyAccessToCase(args.CaseNodeId, Case.CaseService.AccessTypeEnum.Write, false, true);
        var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
        // Same concurrency rule as the merge: a stale LastUpdated aborts before anything is
        // deleted.
        VerifyLastUpdated(pd, args.LastUpdated, "You cannot remove the public disclosure as it has been altered by another user", "You cannot remove the public disclosure as it has been altered by {0}");

        // Check if there are already created dossiers
        if (pd.Dossiers != null && pd.Dossiers.Count > 0)
            throw new ValidationException(_("Dossiers exists on the public disclosure."));

        // Get document PDFs
        var pdfDocs = CurrentPublicDisclosurePDFDocumentHandler.GetPublicDisclosurePDFDocuments(pd.Id);

        // Each stored PDF document is deleted by its node id before the disclosure record goes.
        foreach (var pdfDoc in pdfDocs) 
            CurrentPublicDisclosurePDFDocumentHandler.DeletePDFDocument(pdfDoc.PDFDocumentNodeId);

        PublicDisclosureHandler.Delete(args.CaseNodeId);
        
        // The case id comes from the record loaded before the delete, so it is still available
        // here.
        GDPRPersonalDataDisclosureHandler.HandlePublicDisclosureDeleted(pd.Case_NodeId);
        PublicDisclosurePartyRelationHandler.HandlePublicDisclosureDeleted(pd.Case_NodeId);
    }

    /// <summary>
    /// Saves each relation one call at a time. An empty list does nothing, and a null list throws
    /// from the foreach.
    /// </summary>
    public void StorePartyRelations(List<PublicDisclosurePartyRelation> parties)
    {
        foreach (var party in parties)
            PublicDisclosurePartyRelationHandler.SavePartyOnPublicDisclosure(party);
    }

    /// <summary>
    ///     Finalizes a public disclosure and persists the inclusion status of each of its items.
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    public FullPublicDisclosureDTO FinalizePublicDisclosure(FinalizePublicDisclosureArgs args)
    {
        Condition.Requires(args, "args");
        VerifyLicense();
        HasWriteAccessToCase(args.CaseNodeId);
        // The finalization is logged before the disclosure is changed.
        LogDB.WritePublicDisclosureFinalized(CurrentUserInfo, args.CaseNodeId);

        // Finalize PD
        var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
        // The finish time and user are set on the record and saved before the DTO is built.
        pd.SetFinished(DateTimeUtility.GetPrivaViaNow(), UserHandler.GetUserId(CurrentUserInfo));
        PublicDisclosureHandler.Save(pd);

        // The DTO is built from stored state, and its per-item InclusionStatus values drive the
        // updates below.
        var dto = GetFullPublicDisclosure(new GetFullPublicDisclosureArgs { CaseNodeId = args.CaseNodeId });

        // We re-read the PD items to avoid updating items that doesn't belong to the current case because
        // of the potential malicious client side manipulation.
        var allDossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
        var allDocuments =
            PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosure(allDossiers.Select(d => d.Id).ToList());
        var allRequisitions =
            PublicDisclosureRequisitionHandler.GetRequisitionsForPublicDisclosure(
                allDossiers.Select(d => d.Id).ToList());
        var allEndorsements =
            PublicDisclosureEndorsementHandler.GetEndorsementsForPublicDisclosure(
                allDossiers.Select(d => d.Id).ToList());
        // Attaches the documents, requisitions and endorsements to their dossiers, so the loops
        // below can search them through each dossier's collections.
        PopulateDossierItems(allDossiers, allDocuments, allRequisitions, allEndorsements);

        // Update status of each item according to what user has selected in the PD module,
        // overriding any status set by the merging process to ready!
        foreach (var dossier in dto.Dossiers)
        {
            // DTO dossiers are matched to re-read records by dossier node id. Each matched record
            // is finalized and saved individually.
            var dosPD = allDossiers.FirstOrDefault(d => d.Dossier_NodeId == dossier.DossierNodeId);
            dosPD.Finalize(dossier.InclusionStatus);
            PublicDisclosureDossierHandler.Save(dosPD);

            foreach (var document in dossier.Documents)
            {
                // Documents are matched by original document node id, requisitions and
                // endorsements by their original ids, and only within the matched dossier.
                var docPD = dosPD.Documents.FirstOrDefault(d => d.OriginalDocument_NodeId == document.OriginalDocument_NodeId);
                docPD.Finalize(document.InclusionStatus);
                PublicDisclosureDocumentHandler.Save(docPD);
            }

            foreach (var requisition in dossier.Requisitions)
            {
                var reqPD = dosPD.Requisitions.FirstOrDefault(r => r.OriginalRequisition_Id == requisition.OriginalRequisition_Id);
                reqPD.Finalize(requisition.InclusionStatus);
                PublicDisclosureRequisitionHandler.Save(reqPD);
            }

            foreach (var endorsement in dossier.Endorsements)
            {
                var endPD = dosPD.Endorsements.FirstOrDefault(e => e.OriginalEndorsement_Id == endorsement.OriginalEndorsement_Id);
                endPD.Finalize(endorsement.InclusionStatus);
                PublicDisclosureEndorsementHandler.Save(endPD);
            }
        }

        // Reads the disclosure again so the result reflects the statuses just saved.
        return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs { CaseNodeId = args.CaseNodeId });
    }

    /// <summary>
    /// Used by GDPR - Creates a new dossier in the PD module, adds it to the inbox and sets it as the active dossier
    /// </summary>
    /// <param name="caseNodeId"></param>
    /// <param name="dossierTitle"></param>
    /// <returns></returns>
    public F2Dossier CreateDossierForGDPRSearch(long caseNodeId, string dossierTitle)
    {
        // Passing null with isGDPR true always creates a new dossier from the personal-data final
        // page template.
        var dossierNodeId = UpdateOrCreateDossier(null, dossierTitle, caseNodeId, true);
        var pd = PublicDisclosureHandler.GetFromCaseNodeId(caseNodeId);
        var gdprDossier = F2DossierHandler.Read(dossierNodeId);
        // Puts the dossier in the current user's inbox, makes it the disclosure's active dossier
        // and saves the disclosure.
        AddDossierToInboxAndSetAsActive(gdprDossier, pd, DateTimeUtility.GetPrivaViaNow(), UserHandler.GetUserId(CurrentUserInfo));
        return gdprDossier;
    }

    #region PERSONAL DATA DISCLOSURE GDPR

    /// <summary>
    /// Builds one Hashtable per party with a fresh extractor and exposes the list under the
    /// "parties" key. An empty party list yields an empty list under that key.
    /// </summary>
    private Hashtable GetPartiesMergeData(List<EsdhParty> parties)
    {
	    var partiesList = new List<Hashtable>();
	    foreach (var party in parties)
	    {
		    var singlePartyData = new Hashtable();
		    var dataExtractor = new PartyMergeDataExtractor();
		    dataExtractor.AddSinglePartyToMergeData(party, "", "", singlePartyData, false, false);

		    partiesList.Add(singlePartyData);
	    }
	    
	    return new Hashtable { ["parties"] = partiesList };
    }
    
    /// <summary>
    /// Merges the parties template section with the data and converts the HTML to a PDF stream,
    /// also returning its page count. The caller owns and disposes the stream.
    /// </summary>
    private Stream GetPartiesTemplatePDFData(Hashtable mergeData, out int pageCount)
    {
        var htmlContent =Merge("ps", mergeData, "PersonalDataDisclosureTemplate", "PartiesPage");
        return ConvertHtmlToPDFData(htmlContent, out pageCount);
    }

    /// <summary>
    /// Disables access checks on reads when the current user has the GDPR trust code
    /// </summary>
    public void GDPRAvoidAccessCheck()
    {
        // The flag is set to whether the user holds the GDPR trust code, so calling this also
        // switches checks back on for users without it. The value is copied to the dossier and
        // case handlers, and GDPRResetAccessCheck must follow to restore all three.
        DisableAccessChecksOnReads = CurrentUserInfo.HasTrustCode(TrustCodes.CanAccessGDPRModule);
        F2DossierHandler.DisableAccessChecksOnReads = DisableAccessChecksOnReads;
        CaseHandler.DisableNodeAccessChecksOnReads = DisableAccessChecksOnReads;
    }

    /// <summary>
    /// Enables access checks on reads again
    /// </summary>
    public void GDPRResetAccessCheck()
    {
        // All three flags are cleared together so no handler keeps reads unchecked.
        DisableAccessChecksOnReads = false;
        F2DossierHandler.DisableAccessChecksOnReads = false;
        CaseHandler.DisableNodeAccessChecksOnReads = false;
    }

    /// <summary>
    /// Returns null for both the dossier and the document when no ids are given or no parties are
    /// found. Otherwise it creates a dossier whose content is the selected-parties page merged with
    /// today's date and adds a "Parties" PDF document to it.
    /// </summary>
    public long? CreateDossierWithPartiesPDF(List<int> docIds, out long? docNodeId)
    {
	    docNodeId = null; // default value
	    if (docIds == null || docIds.Count == 0) return null;

	    var parties = EsdhPartyHandler.GetParties(
		    docIds,
		    CurrentUserInfo,
		    EsdhPartySearchArguments.ResultObjectType.All,
		    EsdhPartySearchArguments.ActiveFilterType.All);

	    if (parties == null || parties.Count == 0) return null;

	    var partiesMergeData = new Hashtable {["today"] = DateTime.Now};
	    var title = Merge("p", partiesMergeData, "PersonalDataDisclosureTemplate", "SelectedPartiesPage");

	    // Create the dossier
	    var dossierNodeId = CreateBasicDossier(_("Dossier containing the selected parties"), title, null, true);
	    var partiesData = GetPartiesMergeData(parties);
	    // The using block disposes the PDF stream once the document has been created from it.
	    using (var stream = GetPartiesTemplatePDFData(partiesData, out var pgCount))
		    docNodeId = CreateDocument(dossierNodeId, stream, _("Parties"), pgCount);
	    
	    return dossierNodeId;
    }

    #endregion

    #region Copy public disclosure from one to another

    /// <summary>
    /// First step of the copy chain: creates the destination case and passes the original args and
    /// the creation result on to the main executor.
    /// </summary>
    public CaseCreatingChainResult<CopyPublicDisclosureArgs, FullPublicDisclosureDTO> CopyPublicDisclosure_CaseCreatingExecutor(CopyPublicDisclosureArgs args)
    {
        Condition.Requires(args, "args");
        VerifyLicense();

        var result = CaseService.Instance.CreateCaseWithPendingTaskGuideScripts(args.CreateCaseArgs);
        return new CaseCreatingChainResult<CopyPublicDisclosureArgs, FullPublicDisclosureDTO>(args, result);
    }

    /// <summary>
    /// Reads the source disclosure with all its dossiers and items before the record is reset. The
    /// reset points it at the destination case, and the instance returned by Save supplies the Id
    /// that parents every copied element.
    /// </summary>
    public CaseCreatingChainResult<CopyPublicDisclosureArgs, FullPublicDisclosureDTO> CopyPublicDisclosure_MainExecutor(CaseCreatingChainResult<CopyPublicDisclosureArgs, FullPublicDisclosureDTO> chainResult)
    {
        var destCase = chainResult.CreateCaseResult.Case;
        var publicDisclosure = PublicDisclosureHandler.GetFromCaseNodeId(chainResult.Args.FromCaseNodeId);
        var oldDossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(publicDisclosure.Id);
        var oldDocuments = PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosure(oldDossiers.Select(pdd => pdd.Id).ToList());
        var oldRequisitions =
            PublicDisclosureRequisitionHandler.GetRequisitionsForPublicDisclosure(
                oldDossiers.Select(pdd => pdd.Id).ToList());
        var oldEndorsements =
            PublicDisclosureEndorsementHandler.GetEndorsementsForPublicDisclosure(
                oldDossiers.Select(pdd => pdd.Id).ToList());
        // Document infos for the existing PDFs are fetched by their PDF node ids.
        var oldDocPDFNodes = GetDocumentInfosFromIds(oldDocuments.Select(d => d.PDF_NodeId).ToList(), "d.nodeId");

        var now = DateTimeUtility.GetPrivaViaNow();
        var userId = UserHandler.GetUserId(CurrentUserInfo);
        publicDisclosure.Reset(destCase.NodeId, now, userId);
        publicDisclosure = PublicDisclosureHandler.Save(publicDisclosure);

        // Here the document infos are fetched as children of the old dossiers, keyed on parent id.
        var oldDossierDocs = GetDocumentInfosFromIds(oldDossiers.Select(d => d.Dossier_NodeId).ToList(), "n.parentId");
        // Only the old dossier documents are supplied. The returned tuple's PDF hashes and
        // candidate documents are shared by every dossier copy below.
        var hashResult = InitializeDuplicateRetrieval(new List<PrivaVia.Product.F2.Common.Document>(), oldDossierDocs, new List<PublicDisclosureDossier>());
        var allExistingPdfHashes = hashResult.Item1;
        var potentialMotherPDDocs = hashResult.Item2;

        // Each source dossier is copied with the full lists, which the copy filters for that
        // dossier.
        foreach (var srcDossier in oldDossiers)
        {
	        CopyPublicDisclosureElements(destCase.NodeId, publicDisclosure.Id, srcDossier, oldDocuments, oldRequisitions,
		        oldEndorsements, allExistingPdfHashes, potentialMotherPDDocs, oldDossierDocs, oldDocPDFNodes);
        }

        // The log records the source case id and the destination case number and title.
        LogDB.WritePublicDisclosureCopied(CurrentUserInfo, chainResult.Args.FromCaseNodeId, destCase.F2CaseNumber, destCase.Title);
        // The chain result becomes the full disclosure of the destination case.
        chainResult.Result = GetFullPublicDisclosure(new GetFullPublicDisclosureArgs { CaseNodeId = destCase.NodeId } );

        return chainResult;
    }

    #endregion

    /// <summary>
    /// Renders the final page from the GDPR or the public disclosure template and tries to update
    /// the existing dossier's content with it. If no id is given or the update returns false, a new
    /// dossier is created. For example, id 42 with a failed update returns the new dossier's id,
    /// not 42, so -1 is never returned.
    /// </summary>
    protected long UpdateOrCreateDossier(long? existingDossierNodeId, string dossierTitle, long? caseNodeId, bool isGDPR)
    {
        // Create the final dossier page content
        var mergeData = new Hashtable { ["today"] = DateTime.Now };
        var htmlContent = isGDPR ? Merge("p", mergeData, "PersonalDataDisclosureTemplate", "FinalPersonalDataDisclosurePage") : Merge("p", mergeData, "PublicDisclosureTemplate", "FinalDisclosurePage");

        // Update the dossier on the final dossier page, if possible
        var dossierNodeId = -1L;
        var updatedDossier = false;
        if (existingDossierNodeId.HasValue)
        {
            dossierNodeId = existingDossierNodeId.Value;
            updatedDossier = F2DossierHandler.TryUpdateDossierContent(dossierNodeId, htmlContent, false);
        }
        if (!updatedDossier)
        {
            // Create a new dossier now, if still not created or couldn't update
            dossierNodeId = CreateBasicDossier(dossierTitle, htmlContent, caseNodeId);
        }

        return dossierNodeId;
    }

    /// <summary>
    /// The push message's origin is the namespace plus a fixed class and method path, and the
    /// dossier is added to the current user's inbox.
    /// </summary>
    private void AddDossierToInbox(F2Dossier dossier)
    {
        var dossierService = new DossierLocationService();
        var origin = typeof(PublicDisclosureService).Namespace + ".PublicDisclosureService.AddDossierToInboxAndSetAsActive";
        var userId = UserHandler.GetUserId(CurrentUserInfo);
        var dossierAction = PushNotificationsHandler.CreateDossierPushMessage(
	        dossier, null, origin, default(PushNotificationOrigin));
        dossierService.AddDossierToInbox(dossier.NodeId, userId, dossierAction, false);
    }

    /// <summary>
    /// Adds the specified dossier to the DossierLocation and uses it as Active.
    /// </summary>
    /// <param name="dossier"></param>
    public void AddDossierToInboxAndSetAsActive(F2Dossier dossier, PublicDisclosure pd, DateTime actionTime, int action_UserId)
    {
        // The inbox is updated before the active dossier is set and the disclosure is saved.
        AddDossierToInbox(dossier);
        pd.SetActiveDossier(dossier.NodeId, actionTime, action_UserId);
        PublicDisclosureHandler.Save(pd);
    }

    /// <summary>
    /// This overload maps the node id, comment and inclusion flag one-to-one into the merging
    /// argument.
    /// </summary>
    protected CreatePublicDisclosureDossierMergingArg ConvertArgsToEvent(CreatePublicDisclosureDossierArg arg)
    {
        return new CreatePublicDisclosureDossierMergingArg
        {
            NodeId = arg.NodeId,
            Comment = arg.Comment,
            IsIncluded = arg.IsIncluded
        };
    }
}
