/*
 * Requisition operations, each taking one args object and returning either the updated
 * RequisitionDTO or a result type of its own. They cover create, send, see, distribute, answer,
 * execute, assess and reject, forced changes of deadline and receiver, listing and preview. The
 * argument objects built by IRequisitionViewModel are the inputs to the matching calls here.
 */
using System.Collections.Generic;

using PrivaVia.Database;

using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.Requisitions.Preview;

namespace PrivaVia.Product.F2.Common.SharedServices
{
    /// <summary>
    /// Closing the generic base over RequisitionDTO makes the inherited RemoveRequisitionAnswer
    /// return a plain RequisitionDTO.
    /// </summary>
    public interface IRequisitionService : IRequisitionServiceBase<RequisitionDTO>
    {
        RequisitionDTO CreateRequisition(CreateRequisitionArgs args);

        /// <summary>
        /// There are two send paths: SendUpdateRequisition takes update args, while SendRequisition
        /// below takes the args built by SendArgs with its responsible flag.
        /// </summary>
        SendUpdateRequisitionResult SendUpdateRequisition(SendUpdateRequisitionArgs args);

        RequisitionDTO ReceiverAssessRequisition(ReceiverAssessRequisitionArgs args);

        RequisitionDTO SeeRequisition(SeeRequisitionArgs args);

        RequisitionDTO RejectRequisition(RejectRequisitionArgs args);

        SetRequisitionExecutorResult SetRequisitionExecutor(SetRequisitionExecutorArgs args);

        RequisitionDTO SaveExecutionComment(SaveExecutionCommentArgs args);

        SeeUpdateRequisitionResult SeeUpdateRequisition(SeeUpdateRequisitionArgs args);

        RequisitionDTO ForcedChangeDeadlineRequisition(ForcedChangeDeadlineRequisitionArgs args);

        RequisitionDTO ForcedChangeReceiverRequisition(ForcedChangeReceiverRequisitionArgs args);

        /// <summary>
        /// Execution can be updated with its own args and result, apart from ExecuteRequisition,
        /// which returns the DTO directly.
        /// </summary>
        ExecuteUpdateRequisitionResult ExecuteUpdateRequisition(ExecuteUpdateRequisitionArgs args);

        RequisitionDTO AssessUpdateRequisition(AssessUpdateRequisitionArgs args);

        SendRequisitionResult SendRequisition(SendRequisitionArgs args);

        DistributeRequisitionResult DistributeRequisition(DistributeRequisitionArgs args);

        AnswerRequisitionResult AnswerRequisition(AnswerRequisitionArgs args);

        RequisitionDTO ExecuteRequisition(ExecuteRequisitionArgs args);

        RequisitionListDTO GetRequisitions(GetRequisitionsListArgs args);

        /// <summary>
        /// Unlike the args-based calls, this takes only a dossier node id and returns every
        /// requisition DTO the service reports for that dossier.
        /// </summary>
        IList<RequisitionDTO> GetRequisitionDTOsForDossier(long dossierNodeId);

        RequisitionDTO InternalDeadlineUpdate(InternalDeadlineUpdateArgs args);

        #region Preview
        /// <summary>
        /// Returns the requisition and its preview metadata together in one call.
        /// </summary>
        RequisitionAndPreviewMetadataDTO GetRequisitionAndPreviewMetadataDTO(GetRequisitionAndPreviewMetadataArgs args);
        #endregion

        #region IntrospectiveExtraction
        DataFromDataFileForNewRequisitionDTO GetDataFromDataFileForNewRequisition(GetDataFromDataFileForNewRequisitionArgs args);
        #endregion

    }
}
