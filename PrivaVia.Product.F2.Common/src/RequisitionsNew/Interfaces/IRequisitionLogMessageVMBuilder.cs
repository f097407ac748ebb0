/*
 * A builder with one void ToViewModel overload per requisition log message DTO type, 21 in all, so
 * overload resolution on the DTO's compile-time type picks the matching conversion. Since every
 * overload returns void, any view model produced has to be held by the implementation rather than
 * returned.
 */
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Product.F2.Common.RequisitionsNew.Interfaces
{
    public interface IRequisitionLogMessageVMBuilder
    {
        void ToViewModel(RequisitionCreatedLogMessageDTO dto);

        void ToViewModel(RequisitionEditedAfterSendLogMessageDTO dto);

        void ToViewModel(RequisitionAcceptedLogMessageDTO dto);

        /// <summary>
        /// This overload is separate from the one taking RequisitionAcceptedLogMessageDTO, so
        /// accepted entries with and without a comment each get their own conversion.
        /// </summary>
        void ToViewModel(RequisitionAcceptedWithoutCommentLogMessageDTO dto);

        void ToViewModel(RequisitionReceiverAssessedLogMessageDTO dto);

        void ToViewModel(RequisitionSaveExecutionCommentLogMessageDTO dto);

        void ToViewModel(RequisitionExecutedLogMessageDTO dto);

        void ToViewModel(RequisitionRejectedLogMessageDTO dto);

        void ToViewModel(RequisitionRetractedLogMessageDTO dto);

        void ToViewModel(RequisitionSendLogMessageDTO dto);

        void ToViewModel(RequisitionForwardedLogMessageDTO dto);

        void ToViewModel(RequisitionAnsweredLogMessageDTO dto);

        void ToViewModel(CreatedReplyDossierLogMessageDTO dto);

        void ToViewModel(RequisitionReplyDossierChangedLogMessageDTO dto);

        void ToViewModel(RequisitionReplyDossierRemovedLogMessageDTO dto);

        void ToViewModel(RequisitionReplyDossierSentLogMessageDTO dto);

        void ToViewModel(RequisitionReplyDossierApprovedLogMessageDTO dto);

        void ToViewModel(RequisitionCompletedLogMessageDTO dto);

        void ToViewModel(RequisitionFinishedLogMessageDTO dto);

        /// <summary>
        /// A failed automatic finish has its own DTO and overload, apart from the finished entry
        /// above.
        /// </summary>
        void ToViewModel(RequisitionAutomaticFinishedFailedLogMessageDTO dto);

        void ToViewModel(RequisitionExecutorChangedLogMessageDTO dto);
    }
}
