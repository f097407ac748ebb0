/*
 * Contracts for requisitions exchanged between a sender and a receiver authority: the outgoing and
 * incoming view models expose one args object per action, such as send, accept, retract or
 * execute, next to flags that mark which mode is active. Both view models extend IRequisition, the
 * outgoing one through the non-generic IDistributedRequisition, and both hand out an
 * InternalDeadlineUpdateArgs.
 */
using PrivaVia.F2;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Requisitions {
    public interface IDistributedRequisition : IRequisition {
        int FeatureSetVersion { get; }
    }

    public interface IForeignRequisitionParty {
        string Name { get; }
        string EMail { get; }
    }

    /// <summary>
    /// Extends IRequisition directly, not the non-generic IDistributedRequisition, and redeclares
    /// FeatureSetVersion, so an implementation of this one converts to the other only if it
    /// implements both. The type argument must implement IForeignRequisitionEnumType.
    /// </summary>
    public interface IDistributedRequisition<TForeignRequisitionEnumType> : IRequisition where TForeignRequisitionEnumType : IForeignRequisitionEnumType {
        public DistributedRequisitionType DistributedRequisitionType { get; }
        public string SenderAuthorityName { get; }

        public string ReceiverAuthorityName { get; }

        public int UpdateVersion { get; }
        public int FeatureSetVersion { get; }
        public bool ChangePending { get; }
        public string MySecret { get; }
        public string OtherPartysToken { get; }

        /// <summary>
        /// This type list is paired with a selected title string, while the receiver list below is
        /// paired with a nullable item id.
        /// </summary>
        public List<TForeignRequisitionEnumType> ForeignRequisitionTypes { get; }
        public string SelectedAssessmentForeignTypeTitle { get; }

        public List<TForeignRequisitionEnumType> ReceiverAssessmentTypes { get; }
        public int? SelectedReceiverAssessmentForeignTypeId { get; }

        public string OtherPartysUrl { get; }
        public string ForeignReturnToName { get; }
        public string ForeignReturnToEmail { get; }
        public string ForeignExecutorName { get; }
        public string ForeignExecutorEmail { get; }
    }

    /// <summary>
    /// Each args property serves one outgoing action; the mode flag sits beside
    /// ForcedChangeDeadlineArgs.
    /// </summary>
    public interface IOutgoingDistributedRequisitionViewModel : IDistributedRequisition {
        public SelectReceiverArgs SelectReceiverArgs { get; }
        public SendUpdateDistributedRequisitionArgs SendUpdateArgs { get; }
        public SendDistributedRequisitionArgs SendArgs { get; }
        public AcceptUpdateDistributedRequisitionArgs AcceptUpdateArgs { get; }
        public bool IsForcedChangeDeadlineMode { get; }
        public ForcedChangeDeadlineDistributedRequisitionArgs ForcedChangeDeadlineArgs { get; }
        public RetractOutgoingDistributedRequisitionArgs RetractArgs { get; }
        public AssessUpdateDistributedRequisitionArgs AssessUpdateArgs { get; }
        public InternalDeadlineUpdateArgs InternalDeadlineUpdateArgs { get; }

        public bool ReceiverHasChanged { get; }
    }

    public interface IIncomingDistributedRequisitionViewModel : IRequisition {
        /// <summary>
        /// The only member here that is a method, taking an optional flag that defaults to false.
        /// </summary>
        DistributeDistributedRequisitionArgs DistributeArgs(bool setResponsibleOnDistribute = false);
        ReceiverAssessIncomingDistributedRequisitionArgs ReceiverAssessmentArgs { get; }
        AcceptIncomingDistributedRequisitionArgs AcceptArgs { get; }
        ExecuteUpdateIncomingDistributedRequisitionArgs ExecuteUpdateArgs { get; }
        ExecuteIncomingDistributedRequisitionArgs ExecuteArgs { get; }
        CreateIncomingDistributedRequisitionAnswerArgs AnswerArgs { get; }
        InternalDeadlineUpdateArgs InternalDeadlineUpdateArgs { get; }

        bool IsReceiverAssessmentMode { get; }
        bool IsExecuteMode { get; }
    }
}
