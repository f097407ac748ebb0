using PrivaVia.Product.F2.Common.Requisitions;

namespace PrivaVia.Product.F2.Common.DistributedRequisitions.Services
{
	/// <summary>
	/// Specifies methods for handling incoming Distributed Requisitions.
	/// </summary>
	public interface IIncomingDistributedRequisitionService : IDistributedRequisitionServiceBase
	{
		#region Command methods
		/// <summary>
		/// Distributes the Distributed Requisition.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Result of the distribution</returns>
		DistributeDistributedRequisitionResult Distribute(DistributeDistributedRequisitionArgs args);

		/// <summary>
		/// The receiver assesses the Distributed Requisition.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO ReceiverAssess(ReceiverAssessIncomingDistributedRequisitionArgs args);

		/// <summary>
		/// Accepts the Distributed Requisition.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO Accept(AcceptIncomingDistributedRequisitionArgs args);

		/// <summary>
		/// Executes an update of the Distributed Requisition.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO ExecuteUpdate(ExecuteUpdateIncomingDistributedRequisitionArgs args);

		/// <summary>
		/// Executes the Distributed Requisition.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO Execute(ExecuteIncomingDistributedRequisitionArgs args);

		/// <summary>
		/// Creates an answer to the Distributed Requisition.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO CreateAnswer(CreateIncomingDistributedRequisitionAnswerArgs args);

		/// <summary>
		/// Removes an answer from the Distributed Requisition.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO RemoveAnswer(RemoveIncomingDistributedRequisitionAnswerArgs args);

		/// <summary>
		/// Updates the internal deadline of the Distributed Requisition.
		/// </summary>
		/// <param name="internalDeadlineUpdateArgs">Query parameters</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO InternalDeadlineUpdate(InternalDeadlineUpdateArgs internalDeadlineUpdateArgs);
		#endregion
	}
}
