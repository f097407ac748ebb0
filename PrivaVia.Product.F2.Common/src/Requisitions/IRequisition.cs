/*
 * Read-only view of a requisition's state, grouped by stage: creation, sending, return address,
 * executor, answer and relevance, then the seen, executed, assessed and retracted marks, plus who
 * may see it. Several stage flags sit beside a nullable unit doc id, such as Seen with
 * SeenByUnitDocId.
 */
namespace PrivaVia.Product.F2.Common.Requisitions
{
    public interface IRequisition
    {
        #region Created

        bool Created { get; }

        int? CreatedByUnitDocId { get; }

        string CreatedByUnitName { get; }

        #endregion

        #region Sent / SendFailed

        bool IsExternalRequisition { get; }

        bool HasReceiver { get; }

        int? ReceiverDocId { get; }

        int? ReceiverMembershipId { get; }

        int? ReceiverUnitDocId { get; }

        string ReceiverUnitName { get; }

        bool Sent { get; }

        int? SentByUnitDocId { get; }

        /// <summary>
        /// SendFailed is a separate flag from Sent, so telling "not sent yet" apart from "sending
        /// failed" needs both values.
        /// </summary>
        bool SendFailed { get; }

        #endregion

        #region ReturnTo

        bool HasReturnTo { get; }

        int? ReturnToUnitDocId { get; }

        #endregion

        #region Executor

        int? ExecutorDocId { get; }

        #endregion

        #region Answer

        bool AnswerCreated { get; }

        bool AnswerSent { get; }

        #endregion

        #region Relevant

        bool RelevantAnswerSent { get; }

        bool RelevantApprovalApproved { get; }

        #endregion

        bool Retracted { get; }

        bool Seen { get; }

        int? SeenByUnitDocId { get; }

        bool Executed { get; }

        int? ExecutedByUnitDocId { get; }

        bool Assessed { get; }

        int? AssessedByUnitDocId { get; }

        /// <summary>
        /// The visibility setting is exposed as a VisibleForTypes value rather than as a flag.
        /// </summary>
        VisibleForTypes VisibleFor { get; }
    }
}
