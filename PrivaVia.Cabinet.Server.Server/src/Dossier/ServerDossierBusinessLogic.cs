using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;
using static PrivaVia.Castle.ObjectContainer;

namespace PrivaVia.Cabinet.Server.Server.Dossier
{
    /// <summary>
    /// The dossier rules of DossierBusinessLogic with what only the server knows filled in: the
    /// status of the dossier's case, whether its documents are locked, its unseen endorsements
    /// and its approval process.
    /// </summary>
    public class ServerDossierBusinessLogic : DossierBusinessLogic
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private readonly F2Dossier dossier;

        public ServerDossierBusinessLogic(F2Dossier dossier) : base(dossier)
        {
            this.dossier = dossier;
        }

        public ServerDossierBusinessLogic(F2Dossier dossier, ICurrentUserInformation currentUserInformation) : base(dossier, currentUserInformation)
        {
            this.dossier = dossier;
        }

        /// <summary> The status of the case the dossier is journalized on; open when it is on none. </summary>
        private F2Case.CaseStatus CaseStatus =>
            dossier.IsOnCase ? new CaseHandler().ReadWithoutNodeAccessChecks(dossier.parentId, false)?.Status ?? F2Case.CaseStatus.Open : F2Case.CaseStatus.Open;

        public CanResult CanEditDocumentsWithResult() => CanEditDocumentsWithResult(dossier.DocumentsLocked, CaseStatus);

        public CanResult CanEditDocuments() => CanEditDocumentsWithResult();

        /// <summary> As CanEditDocumentsWithResult, but documents locked on the dossier do not block (the approval document stays editable). </summary>
        public CanResult CanEditDocumentsEvenIfDocumentsLockedWithResult() => CanEditDocumentsWithResult(false, CaseStatus);

        /// <summary> Locking the documents takes the same rights as editing them. </summary>
        public CanResult CanSetDocumentsLocked() => CanEditDocumentsWithResult(false, CaseStatus);

        public bool CanEditStatus() => CanEditStatus(dossier.HasUnseenEndorsements);

        public CanResult CanEditStatusWithResult() => CanEditStatusWithResult(dossier.HasUnseenEndorsements);

        public CanResult CanMoveToWithResult(F2Dossier.ArchiveLocationType moveTo) => CanMoveToWithResult(moveTo, dossier.AccessType, dossier.HasApprovalProcess);

        /// <summary>
        /// Whether the dossier can be sent; a closed case blocks it only under full closed-case
        /// semantics.
        /// </summary>
        public CanResult CanSendDossierWithResult(bool hasSender, bool hasReceivers, F2Case.CaseStatus? caseStatus)
        {
            var blockedByClosedCase = caseStatus == F2Case.CaseStatus.Closed
                                      && PrivaViaInstance.Resolve<ISharedSettingsService>().F2CaseClosedSemantics == F2Case.CaseStatusSemantics.Full;
            return SendEnabledWithResult(hasSender, hasReceivers, dossier.HasUnseenEndorsements, dossier.DeliveryType == DeliveryTypes.OutputManager,
                dossier.Status, blockedByClosedCase);
        }
    }
}
