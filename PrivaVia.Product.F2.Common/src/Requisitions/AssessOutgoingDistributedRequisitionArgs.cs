using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/distributed/assess/outgoing
	/// </summary>
	public class AssessOutgoingDistributedRequisitionArgs : AssessRequisitionArgs
	{
	}
}
