/*
 * Returns the saved process together with the outcome of the parties-without-access handling.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
	public class SaveDesignModeChangesToProcessResult
	{
		public ApprovalProcessDTO ApprovalProcessDTO { get; set; }

		public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
	}
}
