/*
 * Result of starting a process: the process, any warning text, and the parties-without-access
 * outcome.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
	public class StartApprovalProcessDTO
	{
		public ApprovalProcessDTO ApprovalProcessDTO { get; set; }
		public string Warnings { get; set; }

		public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
	}
}
