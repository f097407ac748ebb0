/*
 * The contract a requisition screen offers: the underlying IRequisition, one ready-built argument
 * object per service operation, and mode flags that tell which special flow is active, such as
 * receiver assessment or a forced change of deadline or receiver. Each argument object here has a
 * matching call on IRequisitionService, which takes it as its input.
 */
using System;

using PrivaVia.Database;
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public interface IRequisitionViewModel : IRequisitionViewModelBase
    {
        IRequisition Requisition { get; }

        #region ExecuteWithAccessRestrictionHelper

        /// <summary>
        /// Generic over args and result, each constrained to the parties-without-access interfaces,
        /// so one helper serves any operation whose args and result carry that information;
        /// partyTypeWhichMustHaveAccess defaults to null.
        /// </summary>
        TResult ExecuteWithAccessRestrictionHelper<TResult, TArgs>(TArgs args,
                                                                   Func<TArgs, TResult> execute,
                                                                   PartyType? partyTypeWhichMustHaveAccess = null)
            where TResult : IHasPartiesWithoutAccessResult
            where TArgs : IHasPartiesWithoutAccessArgs;

        #endregion

        #region CreateArgs

        CreateRequisitionArgs CreateArgs { get; }

        #endregion

        #region SendUpdateArgs (SendUpdateRequisitionArgs + SendRequisitionArgs)

        SendUpdateRequisitionArgs SendUpdateArgs { get; }

        SeeUpdateRequisitionArgs SeeUpdateArgs { get; }

        /// <summary>
        /// This is a method rather than a property because the flag changes the args that are
        /// built; the flag defaults to false, as it does for DistributeArgs.
        /// </summary>
        SendRequisitionArgs SendArgs(bool setResponsibleOnSend = false);

        SeeRequisitionArgs SeeArgs { get; }

        #endregion

        #region DistributeArgs

        DistributeRequisitionArgs DistributeArgs(bool setResponsibleOnDistribute = false);

        #endregion

        #region AnswerArgs

        AnswerRequisitionArgs AnswerArgs { get; }

        // To ask for external request when creating answer
        bool IsExternalRequisition { get; }

        bool UserAskedAboutSentExternalRequisition();

        #endregion

        #region ExecuteArgs

        ExecuteRequisitionArgs ExecuteArgs { get; }

        #endregion

        #region Internal only

        ExecuteUpdateRequisitionArgs ExecuteUpdateArgs { get; }

        #endregion

        #region ReceiverAssessment

        bool Sent { get; }

        bool ReceiverHasChanged { get; }

        bool IsReceiverAssessmentMode { get; }

        ReceiverAssessRequisitionArgs ReceiverAssessmentArgs { get; }

        #endregion

        #region ForceChangeDeadline

        bool IsForcedChangeDeadlineMode { get; }

        ForcedChangeDeadlineRequisitionArgs ForcedChangeDeadlineArgs { get; }

        #endregion

        #region ForceChangeReceiver

        bool IsForcedChangeReceiverMode { get; }

        ForcedChangeReceiverRequisitionArgs ForcedChangeReceiverArgs { get; }

        #endregion

        #region InternalDeadlineUpdate

        InternalDeadlineUpdateArgs InternalDeadlineUpdateArgs { get; }

        #endregion
    }
}
