/*
 * Starts the older merge-based public disclosure flow and returns at once with the ids needed to
 * follow its progress. Case creation is split into two steps that must run in order.
 * CompleteMergePublicDisclosure_CaseCreatingExecutor creates the case.
 * CompleteMergePublicDisclosure_MainExecutor then passes that case's NodeId into
 * CreatePublicDisclosureOnExistingCase. That method prepares the PDF dossier and two mass
 * operations, then publishes one event on the synchronous bus that carries all the settings and
 * ids.
 */
using System;
using PrivaVia.Castle;
using PrivaVia.F2.Messages.PublicDisclosures;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.Cabinet.Server.Server.MassOperationsStatus;
using Rebus.Bus;
using Rebus.Bus.Advanced;
using System.Linq;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    public class OldPublicDisclosureService: PublicDisclosureService
    {
        #region bus

        /// <summary>
        /// Bus and SyncBus are resolved from the container on every access rather than cached in a
        /// field.
        /// </summary>
        private static IBus Bus { get { return ObjectContainer.PrivaViaInstance.Resolve<IBus>(); } }
        private static ISyncBus SyncBus { get { return Bus.Advanced.SyncBus; } }
        #endregion

        /// <summary>
        /// Lazy, so the status handler is created only when the first mass operation is started.
        /// </summary>
        private Lazy<MassOperationsStatusHandler> MassOperationsStatusHandler { get; } = new Lazy<MassOperationsStatusHandler>();

        #region Old Public Disclosure Service Execution

        /// <summary>
        /// First chain step: runs the old license check before any case is created. It then creates
        /// the case with its pending task guide scripts and pairs the result with the original args
        /// for the main step.
        /// </summary>
        public CaseCreatingChainResult<CreatePublicDisclosureArgs, CreatePublicDisclosureResult> CompleteMergePublicDisclosure_CaseCreatingExecutor(CreatePublicDisclosureArgs args)
        {
            VerifyOldLicense();

            var caseCreatingResult = CaseService.Instance.CreateCaseWithPendingTaskGuideScripts(args.CreateCaseArgs);

            var chained = new CaseCreatingChainResult<CreatePublicDisclosureArgs, CreatePublicDisclosureResult>(args, caseCreatingResult);

            return chained;
        }

        public CaseCreatingChainResult<CreatePublicDisclosureArgs, CreatePublicDisclosureResult> CompleteMergePublicDisclosure_MainExecutor(CaseCreatingChainResult<CreatePublicDisclosureArgs, CreatePublicDisclosureResult> chainResult)
        {
            // Uses the NodeId of the case made in the first step. The result is stored on the same
            // chain object that is returned.
            chainResult.Result = CreatePublicDisclosureOnExistingCase(
                new CreatePublicDisclosureOnExistingCaseArgs(
                    chainResult.CreateCaseResult.Case.NodeId,
                    false,
                    chainResult.Args));

            return chainResult;
        }

        public CreatePublicDisclosureResult CreatePublicDisclosureOnExistingCase(CreatePublicDisclosureOnExistingCaseArgs args)
        {
            // Rejected before any dossier or mass operation is created.
            if (args == null)
                throw new ArgumentNullException("args");

            // The dossier for the generated PDFs is re-read after create or update, so that its
            // DocumentNumber can be put into the event.
            var dossierNodeId = UpdateOrCreateDossier(default, args.DossierTitle, args.CaseNodeId, false);
            var caseDossier = F2DossierHandler.Read(dossierNodeId);

            // Two progress entries are started before publishing, so their ids can travel in the
            // event and back to the caller. The first is sized by the number of dossiers and the
            // second by the number of documents.
            var dossiersMassOperationId = MassOperationsStatusHandler.Value.StartMassOperation(
                _("Action 1/2: Preparing dossiers for public disclosure"),
                _("Action 1/2: Preparing dossiers for public disclosure"),
                args.Dossiers.Length, false, 1L, 0L, CurrentUserInfo);

            var massOperationId = MassOperationsStatusHandler.Value.StartMassOperation(
                _("Action 2/2: Collecting documents for public disclosure"),
                _("Action 2/2: Collecting documents for public disclosure"),
                args.Documents.Length, false, 1L, 0L, CurrentUserInfo);

            // The merge itself is left to handlers of this event. This method returns right after
            // publishing.
            SyncBus.Publish(ConvertArgsToEvent(args, dossiersMassOperationId, massOperationId, args.CaseNodeId, dossierNodeId, caseDossier.DocumentNumber, args.UserAcceptedReuseExistingPD));

            return new CreatePublicDisclosureResult()
            {
                DossiersMassOperationId = dossiersMassOperationId,
                MassOperationId = massOperationId,
                CaseNodeId = args.CaseNodeId,
                PDFDossierNodeId = dossierNodeId,
            };
        }

        /// <summary>
        /// Public license check for this service; it maps to the same old-license check used before
        /// case creation.
        /// </summary>
        public override void VerifyLicense() => VerifyOldLicense();

        private OldPublicDisclosureMergingInitiatedEvent ConvertArgsToEvent(CreatePublicDisclosureArgsBase args, long dossiersMassOpId, long massOpId, long caseNodeId, long dossierNodeId, long dossierDocumentNumber, bool userAcceptedReuseOfExistingPD)
        {
            // Each nested array is mapped element by element through the ConvertArgsToEvent
            // overloads. Sorting directions are cast one by one to the merging enum, so their
            // numeric values must line up. IncludedContent is converted to a nullable merging
            // value.
            var result = new OldPublicDisclosureMergingInitiatedEvent()
            {
                RequestingUserStaffId = CurrentUserInfo.StaffId,
                CaseNodeId = caseNodeId,
                UserAcceptedReuseOfExistingPD = userAcceptedReuseOfExistingPD,
                RemoveUnwantedFiles = args.RemoveUnwantedFiles,
                IncludedContent = args.IncludedContent.ToAS<MergingIncludedContent?>(),
                DossierTitle = args.DossierTitle,
                DossierNodeIdForCreatedPDFs = dossierNodeId,
                DossierDocumentNumberForCreatedPDFs = dossierDocumentNumber,
                Dossiers = args.Dossiers.Select(d => ConvertArgsToEvent(d)).ToArray(),
                Documents = args.Documents.Select(d => ConvertArgsToEvent(d)).ToArray(),
                Remarks = args.Remarks.Select(r => ConvertArgsToEvent(r)).ToArray(),
                Requisitions = args.Requisitions.Select(r => ConvertArgsToEvent(r)).ToArray(),
                SortingColumns = args.SortingColumns,
                SortingDirections = args.SortingDirections.Select(d => (PublicDisclosureSortDirectionMergingArgs)d).ToList(),
                DossiersMassOperationId = dossiersMassOpId,
                MassOperationId = massOpId,
            };

            return result;
        }
        #endregion
    }
}
