/*
 * Plain data holder for resuming an approval process, with an optional approver and an optional
 * return target and progress.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
	public class ResumeApprovalProcessArgs
	{
		public long ApprovalProcessId { get; set; }
		public long? ApproverId { get; set; }
		public string Comment { get; set; }

		public string Instruction { get; set; }
		public long? ReturnToApproverId { get; set; }
		public ReturnProgressEnum ReturnProgress { get; set; }
	}
}
