namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
	/// <summary>
	/// An actor's decision on an approval process: the comment and instruction it leaves, and how
	/// far a return goes back.
	/// </summary>
	public class ApprovalDecisionArgs
	{
		public string Comment { get; set; }

		public string Instruction { get; set; }

		public ReturnProgressEnum? ReturnProgress { get; set; }

		public long? ReturnToApproverId { get; set; }

		public ReturnProgressEnum? LowerFwdReturnProgress { get; set; }
	}
}
