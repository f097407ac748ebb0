using PrivaVia.Product.F2.Common.Requisitions;

namespace PrivaVia.Product.F2.Common.DistributedRequisitions.Services
{
	/// <summary>
	/// Specifies methods shared by incoming and outgoing Distributed Requisitions.
	/// </summary>
	public interface IDistributedRequisitionServiceBase
	{
		/// <summary>
		/// Creates an info mail for a Distributed Requisition.
		/// </summary>
		/// <param name="args">Query parameters</param>
		/// <returns>Information on the created info mail</returns>
		CreateDistributedRequisitionInfoMailDTO CreateInfoMail(CreateDistributedRequisitionInfoMailArgs args);

		/// <summary>
		/// Gets the pending change of a Distributed Requisition.
		/// </summary>
		/// <param name="requisitionId">Id of the requisition</param>
		/// <returns>Information on the pending change</returns>
		DistributedRequisitionChangePendingDTO GetDistributedRequisitionChangePending(long requisitionId);

		/// <summary>
		/// Gets a Distributed Requisition.
		/// </summary>
		/// <param name="requisitionId">Id of the requisition</param>
		/// <returns>Information on the Distributed Requisition</returns>
		DistributedRequisitionDTO GetDistributedRequisition(long requisitionId);
	}
}
