/*
 * Copies dossiers, tracks copies made to cases, removes documents from dossiers and starts reply,
 * forward and requisition dossiers. CopyDossier makes an empty draft and, on request, copies the
 * source's metadata into it. CopyDossierToCase clones the source, fills it in the user's draft
 * folder, moves it to the target case and then settles its security groups. Both finish with
 * UpdateInternal and a final Read. Copies to cases share a CaseCopyId, which the lookup methods
 * query, and the reply and forward entry points all delegate to the ReplyOrForwardF2Dossier
 * overload taking an F2Dossier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using PrivaVia.Database;
using System.Data;
using System.ServiceModel;
using CuttingEdge.Conditions;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Product.F2.Common.UserInteraction;
using PrivaVia.Cabinet.Server.Server.Documents;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.PdfGenerator.Common;
using PrivaVia.StringUtility;
using System.Data.SqlClient;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.CMail;
using PrivaVia.Product.F2.Common.Calendar;
using PrivaVia.Cabinet.Server.Server.F2.Calendar;
using PrivaVia.Cabinet.Server.Server.NgDP;
using static PrivaVia.Database.QueryBuilder;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Windows;
using PrivaVia.Cabinet.Server.Server.OutputManager;
using OutputManager.Server;
using PrivaVia.F2.UIRules;
using PrivaVia.Product.F2.Common.Signatures;
using CsvHelper;
using CsvHelper.Configuration;
using ValidationException = PrivaVia.ErrorHandling.ValidationException;
using PrivaVia.Pdf.Common;
using OutputManager.Messages;
using PrivaVia.Rebus;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.F2.SelfService.Interface;
using Castle.Core.Internal;
using PrivaVia.Castle;
using System.Diagnostics.CodeAnalysis;

using DossierOperations = PrivaVia.Product.F2.Common.DossierOperations;
using Dossiers = PrivaVia.Product.F2.Common.Dossiers;
namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        /// <summary>
        /// Coppies a dossier and returns the new one.
        /// </summary>
        /// <param name="args">Validated internally.</param>
        /// <returns>The new dossier.</returns>
        public F2Dossier CopyDossier(Dossiers.CopyDossierArgs args)
        {
            // A null args fails here before anything is read or created.
            Condition.Requires(args).IsNotNull();

            // A missing source returns null here instead of throwing, unlike CopyDossierToCase,
            // which raises a ValidationException.
            var dossier = Read(args.DossierNodeId, true);

            if (dossier == null) return null;

            // The copy is created empty, taking the private flag and delivery type from the
            // source. Its title, case and approval settings come from args.
            // With CopyDocument the source's dossier document is copied below, so no empty one is made.
            var newDossierId = CreateNewEmptyDossier(dossierName: args.Title, caseNodeId: args.CaseNodeId, isPrivate: dossier.IsPrivate, createSpecialDocument: !args.CopyDocument, deliveryType: dossier.DeliveryType, newEmptyApproval: args.NewEmptyApproval, approvalTemplateId: args.ApprovalProcessTemplateId, approvalProcessDeadline: args.ApprovalProcessDeadline, respectApprovalDeadline: args.RespectApprovalDeadline);
            // The new dossier is read back so that later steps work on its stored state, including
            // the NodeId it was given.
            F2Dossier newDossier = Read(newDossierId, true);

            // Documents go from source to copy. The dossier document is copied only when
            // CopyDocument is set, and attached documents are never copied.
            CopyDossierDocuments(
                dossier.NodeId,
                newDossierId,
                copySpecialDocument: args.CopyDocument,
                copyAttachedDocuments: false,
                excludeExternalRequisitionXml: false,
                copyMultibleDossiers: false);

            // These lists stay null unless CopyMetadata is set, and they reach UpdateInternal as
            // null in that case.
            List<EsdhParty> receivers = null;
            List<EsdhParty> ccList = null;
            List<EsdhParty> bccList = null;
            List<KeyWord> keywordList = null;
            List<EsdhParty> additionalFunctionsList = null;

            if (args.CopyMetadata)
            {
                // Only the party types from GetCopyDossierPartyTypes are copied. Unlike
                // CopyDossierToCase, CaseWorker is not added to that set here.
                EsdhPartyHandler.CopyDossierNodeParties(dossier.NodeId, newDossier, true, CurrentUserInfo, onlyTheseTypes: PrivaVia.Cabinet.Server.Server.Dossier.DossierHelper.GetCopyDossierPartyTypes(), true, true);

                // The current user becomes responsible on the copy. Setting NodeId ties the party
                // to the new dossier rather than to the user's own node.
                var currentUserAsParty = EsdhPartyHandler.GetUserAsEsdhParty(CurrentUserInfo.OrganizationId.Value, CurrentUserInformation.CurrentUserId, CurrentUserInfo);
                currentUserAsParty.NodeId = newDossier.NodeId;
                EsdhPartyHandler.SetResponsible(newDossier, currentUserAsParty, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo);

                // The copy is read again so the copied parties and the new responsible party are
                // present before fields are overwritten below.
                newDossier = Read(newDossier.NodeId, true);

                // Name, title and parent are saved because CopyClientWritableFieldsFrom would
                // otherwise take the source's values. They are restored right after, and the
                // dates, status, lock and type are reset so the copy starts as an unlocked draft
                // in progress.
                string nodeName = newDossier.Name;
                string title = newDossier.Title;
                long currentDossierFolderId = newDossier.parentId;
                newDossier.CopyClientWritableFieldsFrom(dossier);
                newDossier.Name = nodeName;
                newDossier.Title = title;
                newDossier.parentId = currentDossierFolderId;
                newDossier.DossierDate = null;
                newDossier.MailReceivedDate = null;
                newDossier.MailSendDate = null;
                newDossier.Status = DossierStatusTypes.InProgress;
                newDossier.DocumentsLocked = false;
                newDossier.DossierType = DossierTypes.DraftDossier;
                //Skip copying keywords if they are read only, because this action can not be undone when delete validation is needed on update.
                if (!DossierAppSettings.CreateDossierKeywordsIsVisible)
                {
                    // Keywords are copied only when the create-dossier keyword setting is not
                    // visible. Otherwise keywordList stays null.
                    var target = new KeyWordHandler();
                    target.SetKeyWordList(newDossier.NodeId, target.Read(dossier.NodeId));
                    // The stored keyword list of the copy is read back so UpdateInternal gets the
                    // same list that was just saved.
                    keywordList = target.Read(newDossier.NodeId);
                }

                // Copy extensionsdata:
                ExtensionDataHandler.CopyToNewVersion((int)NodeTypes.EsdhDossier, dossier.NodeId, newDossier.NodeId);

                // Receivers, CC and BCC are read from the copy after its parties were copied, so
                // they reflect what CopyDossierNodeParties wrote.
                receivers = EsdhPartyHandler.GetReceivers(newDossier.NodeId, CurrentUserInfo);
                ccList = EsdhPartyHandler.GetCCList(newDossier.NodeId, CurrentUserInfo);
                bccList = EsdhPartyHandler.GetBccList(newDossier.NodeId, CurrentUserInfo);

                // Additional case workers and additional units are merged into one list for
                // UpdateInternal's supplementary parameter.
                var staffs = EsdhPartyHandler.GetAdditionalCaseWorkers(newDossier.NodeId, CurrentUserInfo);
                staffs.AddRange(EsdhPartyHandler.GetAdditionalUnits(newDossier.NodeId, CurrentUserInfo));
                additionalFunctionsList = staffs;

                new DossierMailOptionsHandler().Copy(dossier.NodeId, newDossier.NodeId);

                //calculate ExternalReceiversExist here so the values don't get out of sync.
                var hasReceivers = receivers.Any() || ccList.Any() || bccList.Any();
                // Runs only when the source has delivery options. An Initial delivery type becomes
                // ExternalInitial when the copy has any receiver, CC or BCC, and InternalInitial
                // when it has none. For example, Initial with one CC party gives ExternalInitial.
                // Other types are kept.
                DeliveryOptions.GetNullable(dossier.NodeId)?.With(newDossier.NodeId)
                    .With(dossier.DeliveryType == DossierOperations.DeliveryTypes.Initial ? hasReceivers ? DossierOperations.DeliveryTypes.ExternalInitial : DossierOperations.DeliveryTypes.InternalInitial : dossier.DeliveryType)
                    .Save(hasReceivers);

                // Output manager data is copied under the copy's own document number and version
                // number.
                new OutputManagerService().Copy(dossier.NodeId, newDossier.NodeId, newDossier.DocumentNumber, newDossier.VersionNumber);

                // The sender is taken from the copy's parties, so it exists only after the party
                // copy above.
                var sender = EsdhPartyHandler.GetSender(newDossier.NodeId, CurrentUserInfo);

                new NgDPDossierDataService().CopyToUnsentDossier(dossier.NodeId, newDossier.NodeId, sender);

                // When the copy sits under the same parent as the source, the source's inheritance
                // flag is kept. Otherwise inherit is false, and the second argument of
                // GetSecurityGroups is true.
                bool inherit = newDossier.parentId == dossier.parentId;
                var bnoInherit = !inherit;

                var securityGroups = NodeAccessHandler.GetSecurityGroups(dossier.NodeId, bnoInherit, CurrentUserInfo);

                // When the parents differ, inheritance is switched on only if no groups were
                // found. For example, two groups on the source give accessInherit false, and both
                // groups are set on the copy explicitly.
                var accessInherit = inherit ? dossier.AccessInherit : securityGroups.Count == 0;

                NodeAccessHandler.SetNodeSecurityGroups(newDossier.NodeId, securityGroups, accessInherit, true, default, CurrentUserInfo);
            }

            // The copy is saved whether or not metadata was copied. The access recomputation after
            // it works on the saved state.
            UpdateInternal(newDossier, receivers, ccList, bccList, keywordList, supplementaryCaseWorkersAndUnits: additionalFunctionsList);
            AccessHandler.UpdateDossierNodeAccess(newDossier.NodeId);

            // The result is read again so the caller gets the fully updated copy.
            return Read(newDossier.NodeId, false);
        }

        /// <summary>
        /// This method copies a dossier from one case to a specified target case. The method will check if the dossier was copied to a case before and
        /// if someone copies it again, it will raise an exception. In this case the copy must be deleted or the copy must be cleared.
        /// </summary>
        /// <param name="caseNodeId">The node id of the case this needs to be copied to.</param>
        /// <param name="args">The needed arguments for the dossier copy.</param>
        /// <param name="ignorePreviousCaseCopy">This will work like the the 'apply to all copies' button on the client.</param>
        /// <param name="justCopyDossierAccessRestriction">Used by CopyDossierAccesToCaseProcess specifically. DO NOT USE FOR ANYTHING ELSE.</param>
        /// <returns></returns>
        public F2Dossier CopyDossierToCase(long caseNodeId, Dossiers.CopyDossierToCaseArgs args, bool ignorePreviousCaseCopy, UserInteractionArgs userInteractionArgs, bool justCopyDossierAccessRestriction = false)
        {
            // A null args fails before any state is touched.
            Condition.Requires(args).IsNotNull();

            // The list is made non-null because the no-read-access branch below adds to it.
            if (args.NewDossierSecurityGroups == null)
                args.NewDossierSecurityGroups = new  List<NodeAccess>();

            // In this mode any groups passed in are replaced by the source dossier's current
            // security groups.
            if (justCopyDossierAccessRestriction)
                args.NewDossierSecurityGroups = NodeAccessHandler.GetSecurityGroups(args.DossierNodeId, false, CurrentUserInfo);

            var dossier = Read(args.DossierNodeId, true);

            if (dossier == null)
                throw new ValidationException(DossierErrorReason.NotFound, _("Unable to find dossier for copying"));

            // User interaction is handled once the source is known, before any copy is created.
            HandleUserInteraction(dossier, userInteractionArgs);

            // Here we check for the flag, if this dossier was copied to a case before. The user might want to this no matter what.
            if (!ignorePreviousCaseCopy && dossier.CaseCopyId.HasValue)
            {
                // The lookup covers only active, non-binned copies outside personal and library
                // folders. A copy already under caseNodeId blocks a new one unless
                // ignorePreviousCaseCopy is set.
                List<F2Dossier> casesDossiers = GetCaseCopiedDossiers(dossier.CaseCopyId.Value);
                if (casesDossiers.Any(d => d.parentId == caseNodeId))
                    throw new ValidationException(_("The copy could not be added to the case as there already exists a copy of this dossier on it"));
            }

            // The new dossiers is a copy of the old, which is then modified according to the client input.
            F2Dossier newDossier = new F2Dossier(dossier);
            // The clone first lives in the current user's draft folder and gets a fresh document
            // number from the organization folder, version 1 and the active flag. It is moved to
            // the case only later.
            newDossier.parentId = UserHandler.GetDraftFolderForUser();
            newDossier.DocumentNumber = GetNextDocumentNumber(EsdhOrganization.GetOrganizationFolderNodeId(CurrentUserInfo.AuthorityId.Value));
            newDossier.VersionNumber = 1;
            newDossier.ActiveVersion = true;
            // The copy keeps the source's CaseCopyId, which links it to the other copies, unless
            // DoNotSetCaseCopyId is set. A source without one yields a copy without one.
            newDossier.CaseCopyId = args.DoNotSetCaseCopyId ? null : dossier.CaseCopyId;
            // Create stores the clone and returns it. The later steps rely on the NodeId it
            // carries.
            newDossier = Create(newDossier);
            // Documents are duplicated into the copy, with filed-by details updated on the target
            // documents.
            DuplicateDossierDocuments(dossier.NodeId, newDossier.NodeId, updateFiledByOnThese: DocumentProvenance.TargetDocuments);

            // The shared copy party types are extended with CaseWorker. The result's HasReceivers
            // flag decides how delivery options are copied below.
            var partyTypesToCopy = PrivaVia.Cabinet.Server.Server.Dossier.DossierHelper.GetCopyDossierPartyTypes();
            partyTypesToCopy.Add(PartyType.CaseWorker);
            var copyDossierNodePartiesResult = EsdhPartyHandler.CopyDossierNodeParties(dossier.NodeId, newDossier, false, CurrentUserInfo, onlyTheseTypes: partyTypesToCopy, true, false);

            // The copy's keywords are replaced with the source's keywords.
            new KeyWordHandler().ReplaceKeywordsForNode(dossier.NodeId, newDossier.NodeId);

            // Copy extensionsdata:
            ExtensionDataHandler.CopyToNewVersion((int)NodeTypes.EsdhDossier, dossier.NodeId, newDossier.NodeId);

            new DossierMailOptionsHandler().Copy(dossier.NodeId, newDossier.NodeId);
            DeliveryOptionsService.Copy(dossier.NodeId, newDossier.NodeId, copyDossierNodePartiesResult.HasReceivers);

            // The copy is added to every archive where units keep the source.
            CreateDossierLocationForUnits(dossier.NodeId, newDossier.NodeId);

            // The current user is made responsible on the copy, as in CopyDossier.
            var currentUserAsParty = EsdhPartyHandler.GetUserAsEsdhParty(CurrentUserInfo.OrganizationId.Value, CurrentUserInformation.CurrentUserId, CurrentUserInfo);
            currentUserAsParty.NodeId = newDossier.NodeId;
            EsdhPartyHandler.SetResponsible(newDossier, currentUserAsParty, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo);

            // The copy moves from the draft folder to the target case only after all content and
            // parties are in place. UpdateInternal stores the new parent.
            newDossier.parentId = caseNodeId;
            UpdateInternal(newDossier);

            bool? accessinherit;
            // The access-restriction mode always modifies groups with the source's groups and
            // passes true as the fifth argument. Otherwise the caller's action and groups apply
            // with false.
            if (justCopyDossierAccessRestriction)
                ApplySecurityGroupChanges(F2Dossier.SecurityGroupActions.ModifyDossierSecurityGroups, args.NewDossierSecurityGroups, newDossier.NodeId, newDossier.AccessInherit, true, out accessinherit);
            else
                ApplySecurityGroupChanges(args.SecurityGroupAction, args.NewDossierSecurityGroups, newDossier.NodeId, newDossier.AccessInherit, false, out accessinherit);

            // If the applied groups leave the current user unable to read the copy, an entry for
            // the user's staff id is added to args.NewDossierSecurityGroups and the groups are
            // applied again. This also changes the caller's args list.
            if (!AccessHandler.AccessRightRead(newDossier.NodeId, CurrentUserInfo, NodeAccess.AccessDimensions.DMSAccess))
            {
                args.NewDossierSecurityGroups.Add(new NodeAccess(newDossier.NodeId, CurrentUserInfo.StaffId, default(int?), currentUserAsParty.Name, null, "", true, true, false, false));
                ApplySecurityGroupChanges(F2Dossier.SecurityGroupActions.ModifyDossierSecurityGroups, args.NewDossierSecurityGroups, newDossier.NodeId, newDossier.AccessInherit, false, out accessinherit);
            }
                
            // The log records the new node together with the source's document number.
            LogDB.WriteCopyDossierToCase(CurrentUserInfo, newDossier.NodeId, dossier.DocumentNumber);

            return Read(newDossier.NodeId, false);
        }

        /// <summary>
        /// Gets the dossiers for a given caseCopyId.
        /// </summary>
        /// <param name="caseCopyId"></param>
        /// <returns></returns>
        public List<F2Dossier> GetCaseCopiedDossiers(Guid caseCopyId)
        {
            // All filter values go in as SQL parameters, and the two folder node types are
            // excluded through the NOT IN clause.
            var args = new Dictionary<string, object>();
            args["@caseCopyId"] = caseCopyId;
            args["@activeversion"] = 1;
            args["@private"] = NodeTypes.PersonalFolder;
            args["@library"] = NodeTypes.LibraryFolder;

            // A dossier counts as a case copy only when it is the active version, its parent is
            // neither a personal nor a library folder, and it is not binned.
            string where = "CaseCopyId = @caseCopyId AND Activeversion = @activeversion AND parentNode.nodetype NOT IN (@private, @library) AND node.BinnedDate IS null";

            return dossierHandler.Read(where, args);
        }

        /// <summary>
        /// Gets an overview of where the copied dossiers are located
        /// </summary>
        /// <param name="caseCopyId">Case copy ID</param>
        public DossierCopyOverviewDTO GetDossierCopyOverview(Guid caseCopyId)
        {
            // The dossier and case lists get one entry each per copied dossier, so index i in both
            // refers to the same dossier. A dossier without a case gets an empty CopyCase.
            List<DossierCopyOverviewDTO.CopyDossier> copyDossiers = new List<DossierCopyOverviewDTO.CopyDossier>();
            List<DossierCopyOverviewDTO.CopyCase> copyCases = new List<DossierCopyOverviewDTO.CopyCase>();

            DossierCopyOverviewDTO dossierCopyOverview = new DossierCopyOverviewDTO(copyDossiers, copyCases);
            // Only copies matching GetCaseCopiedDossiers' filters appear in the overview.
            List<F2Dossier> copiedDossiers = GetCaseCopiedDossiers(caseCopyId);
            foreach (var copiedDossier in copiedDossiers)
            {
                copyDossiers.Add(new DossierCopyOverviewDTO.CopyDossier
                {
                    DossierNodeId = copiedDossier.NodeId,
                    DossierTitle = copiedDossier.Title,
                    DossierNumber = copiedDossier.DocumentNumber.ToString(),
                    DossierCreatedDate = copiedDossier.CreatedDate,
                    DossierCreatedBy = copiedDossier.CreatedByUserName
                });
                // Case details come from the dossier itself. An empty CopyCase keeps the two lists
                // aligned when there is no case.
                if (copiedDossier.CaseNodeId.HasValue)
                {
                    copyCases.Add(new DossierCopyOverviewDTO.CopyCase
                    {
                        CaseNodeId = copiedDossier.CaseNodeId.Value,
                        CaseTitle = copiedDossier.CaseTitle,
                        CaseNumber = copiedDossier.F2CaseNumber
                    });
                }
                else
                    copyCases.Add(new DossierCopyOverviewDTO.CopyCase());
            }

            return dossierCopyOverview;
        }

        /// <summary>
        /// Gets the list of NodeIds for the copied Dossiers
        /// </summary>
        /// <param name="caseCopyId"></param>
        public List<long> GetNodeIdsForCaseCopiedDossiers(Guid caseCopyId)
        {
            // SQL query to fetch the NodeIds for copied dossiers with the given caseCopyId
            string query = "select nodeid from F2Dossier where CaseCopyId=@caseCopyId";

            // Execute the query
            DBHandler dbHandler = new DBHandler();
            // Unlike GetCaseCopiedDossiers, this query has no filter on version, folder type or
            // binned date, so every row with the CaseCopyId is returned.
            SqlCommand cmd = dbHandler.BuildCommand(query);
            cmd.Parameters.AddWithValue("@caseCopyId", caseCopyId);

            DataSet ds = dbHandler.SqlQuery(cmd);

            DataTable nodeIdTable = ds.Tables[0];

            // Parse dataset into a list
            List<long> result = new List<long>();

            foreach (DataRow row in nodeIdTable.Rows)
            {
                // Rows whose nodeId is DBNull are skipped. An empty result yields an empty list.
                if (!row["nodeId"].Equals(DBNull.Value))
                    result.Add((long)row["nodeId"]);
            }

            return result;
        }

        private void CreateDossierLocationForUnits(long sourceDossierNodeId, long dossierCopyNodeId)
        {
            // Only locations in the Units context are read. Each one adds the copy to the archive
            // named by the location's DocId.
            List<UserDossierLocation> unitsDossierLocations = new UserDossierLocationHandler().GetAllDossierLocationsForDossier(sourceDossierNodeId, UserDossierLocationHandler.UserDossierLocationContextType.Units);
            var handler = new PrivaVia.Cabinet.Server.Server.F2.Services.DossierLocationService();
            foreach (UserDossierLocation loc in unitsDossierLocations)
                handler.AddDossierToArchive(dossierCopyNodeId, loc.DocId);
        }

        /// <summary>
        /// Creates a new special document as defined in <see cref="Dossiers.SpecialDocument"/>
        /// </summary>
        public void CreateDossierDocument(Dossiers.CreateDossierDocumentArgs args)
        {
            // Only the dossier node id is passed on, and both remaining arguments are null.
            CreateSpecialDocument(args.DossierNodeId, null, null);
        }

        ///<summary>
        /// Deletes a dossier document for a dossier. 
        /// </summary>
        public Dossiers.DeleteDossierDocumentResult DeleteDocument(long dossierNodeId, long documentNodeId)
        {
            // Every check below returns a failure result instead of throwing. The first failing
            // check decides the message.
            var dossier = Read(dossierNodeId, true);

            if (dossier == null)
                return new Dossiers.DeleteDossierDocumentResult(CanResult.Failure(_("Either the dossier does not exist or you do not have access to it")));

            // A null document means it is missing or the user lacks access, and both cases give
            // the same failure.
            var document = DocHandler.GetDocumentInfo(documentNodeId, -1, CurrentUserInfo, false, "You do not have access to this document");

            if (document == null)
                return new Dossiers.DeleteDossierDocumentResult(CanResult.Failure(_("Either the document does not exist or you do not have access to it")));

            // The dossier's own dossier document can never be removed through this method.
            if (document.F2DocumentType == F2DocumentType.DossierDocument)
                return new Dossiers.DeleteDossierDocumentResult(CanResult.Failure(_("Dossier documents cannot be deleted")));

            // Editing rights are judged by the dossier business logic for the current user. Its
            // failure result is returned unchanged.
            var businessLogic = new PrivaVia.Cabinet.Server.Server.Dossier.ServerDossierBusinessLogic(dossier, new PrivaVia.Cabinet.Server.Server.CurrentUser.ServerContextInformation(CurrentUserInfo));
            var canEditDocumentsResult = businessLogic.CanEditDocumentsWithResult();

            if (!canEditDocumentsResult.Can)
                return new Dossiers.DeleteDossierDocumentResult(canEditDocumentsResult);

            // A document tied to an agenda item of a meeting that is not finalized is kept.
            if (PrivaVia.Cabinet.Server.Server.F2Manager.F2ManagerMeetingService.DocumentRelatedToNonFinalizedMeeting(documentNodeId))
                return new Dossiers.DeleteDossierDocumentResult(CanResult.Failure(_("The document cannot be deleted as it is related to an agenda item on an open meeting")));

            // Deletion reporting false becomes a generic failure result rather than an exception.
            if (DocHandler.DeleteDocument(documentNodeId, CurrentUserInfo))
            {
                return new Dossiers.DeleteDossierDocumentResult(CanResult.Success);
            }
            else
                return new Dossiers.DeleteDossierDocumentResult(CanResult.Failure(_("An unexpected error occured while deleting the document")));
        }

        ///<summary>
        /// Create a new version of a dossier and delete a document
        /// </summary>
        public Dossiers.CreateNewDossierVersionAndDeleteDocumentResult CreateNewDossierVersionAndDeleteDocument(long dossierNodeId, long documentNodeId)
        {
            // The new version is created before the delete is attempted. It therefore already
            // exists when ThrowIfCannot turns a failed delete result into an exception.
            var createNewDossierVersionResult = CreateNewDossierVersion(dossierNodeId);

            var deleteDossierDocumentResult = DeleteDocument(dossierNodeId, documentNodeId);

            deleteDossierDocumentResult.Result.ThrowIfCannot();

            return new Dossiers.CreateNewDossierVersionAndDeleteDocumentResult(deleteDossierDocumentResult, createNewDossierVersionResult);
        }

        /// <summary>
        /// Creates a new dossier, which has the title of the original dossier attached by the text "ang." and attaches the content from the original dossier as document(s).
        /// </summary>
        /// <param name="originalDossierNodeId"></param>
        /// <param name="includeAttachments"></param>
        /// <param name="ignoreCaseHelp"></param>
        public F2Dossier ExternalRequisitionDossier(long originalDossierNodeId, bool includeAttachments, bool ignoreCaseHelp, SignatureTypes signatureTypes = SignatureTypes.ReplyForwardDossier)
        {
            // The requisition title comes from RequisitionService. Reply-all, override and reply
            // flags are false with no reply content, and only this caller passes true as the last
            // argument.
            var originalDossier = Read(originalDossierNodeId, false);
            var newDossierTitle = Cabinet.Server.Server.Requisition.RequisitionService.GenerateExternalRequisitionDossierTitle(originalDossier.Title);
            return ReplyOrForwardF2Dossier(originalDossier, newDossierTitle, false, false, null, includeAttachments, false, ignoreCaseHelp, signatureTypes, true);
        }

        public F2Dossier ForwardF2Dossier(long originalDossierNodeId, bool includeAttachments, bool ignoreCaseHelp, SignatureTypes signatureTypes = SignatureTypes.ReplyForwardDossier)
        {
            // The forward subject is built from the original title, and the call is a non-reply
            // with no overriding content.
            var originalDossier = Read(originalDossierNodeId, false);
            var newDossierTitle = StringUtility.Utility.GenerateForwardMailSubject(originalDossier.Title);
            return ReplyOrForwardF2Dossier(originalDossier, newDossierTitle, false, false, null, includeAttachments, false, ignoreCaseHelp, signatureTypes);
        }

        public F2Dossier ReplyF2Dossier(long originalDossierNodeId, bool replyAll, bool includeAttachments, bool ignoreCaseHelp, SignatureTypes signatureTypes = SignatureTypes.ReplyForwardDossier)
        {
            // The reply subject is built from the original title, and replyAll is passed through
            // with isReply set to true.
            var originalDossier = Read(originalDossierNodeId, false);
            var newDossierTitle = StringUtility.Utility.GenerateReplyMailSubject(originalDossier.Title);
            return ReplyOrForwardF2Dossier(originalDossier, newDossierTitle, replyAll, false, null, includeAttachments, isReply: true, ignoreCaseHelp, signatureTypes);
        }

        public F2Dossier ReplyOrForwardF2Dossier(long originalDossierNodeId, string newDossierName, bool replyAll, bool overrideReplyContent, string replyContent, bool includeAttachments, bool isReply, bool ignoreCaseHelp, SignatureTypes signatureTypes = SignatureTypes.ReplyForwardDossier)
        {
            // The dossier is read by node id, and the call then goes to the overload that takes
            // the F2Dossier.
            var originalDossier = Read(originalDossierNodeId, false);
            return ReplyOrForwardF2Dossier(originalDossier, newDossierName, replyAll, overrideReplyContent, replyContent, includeAttachments, isReply, ignoreCaseHelp, signatureTypes);
        }
    }
}
