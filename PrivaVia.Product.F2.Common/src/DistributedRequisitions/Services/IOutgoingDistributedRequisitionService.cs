using PrivaVia.Product.F2.Common.Requisitions;

namespace PrivaVia.Product.F2.Common.DistributedRequisitions.Services
{
	/// <summary>
	/// Specifies methods for handling outgoing Distributed Requisition.
	/// </summary>
	public interface IOutgoingDistributedRequisitionService : IDistributedRequisitionServiceBase
	{
		#region Command methods
		/// <summary>
		/// Create a Distributed Requisition.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Summary information about the created object.</returns>
		DistributedRequisitionDTO Create(CreateOutgoingDistributedRequisitionArgs args);

		/// <summary>
		/// Delete a Distributed Requisition.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Indicator whether the requisition was deleted or not (deactivated or never started)</returns>
		bool Delete(DeleteRequisitionArgs args);

		/// <summary>
		/// Selects the receiver of the Distributed Requisition.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO SelectReceiver(SelectReceiverArgs args);

		/// <summary>
		/// Issues an update of the Distributed Requisition
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO SendUpdate(SendUpdateDistributedRequisitionArgs args);

		/// <summary>
		/// Accept the update of the Distributed Requisition and send the new information
		/// to the receiver of the Distributed Requisition.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO AcceptUpdate(AcceptUpdateDistributedRequisitionArgs args);

		/// <summary>
		/// The sender (possibly together with the receiver) changes the submisstion deadline.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO ForcedChangeDeadline(ForcedChangeDeadlineDistributedRequisitionArgs args);

		/// <summary>
		/// Sender may retract an outgoing Distributed Requisition added,
		/// i.e. no answers have been sent.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO Retract(RetractOutgoingDistributedRequisitionArgs args);

		/// <summary>
		/// Accepts the update of the assessment of the Distributed Requisition
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO AssessUpdate(AssessUpdateDistributedRequisitionArgs args);

		/// <summary>
		/// Changes/updates the assessment of the distributed reqisition and
		/// completes/answers the assessment part. The receiver does not see
		/// the assessment, but only the result: complete or inadmissible.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information about the created object</returns>
		DistributedRequisitionDTO Assess(AssessOutgoingDistributedRequisitionArgs args);

		/// <summary>
		/// Gets the feature set version of the Distributed Requisition.
		/// </summary>
		/// <param name="args">Query parameters</param>
		void GetFeatureSetVersion(GetFeatureSetVersionArgs args);
		#endregion
	}
}
