namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
	/// <summary>
	/// Used by the save decision command from F2 to go from e.g. unknown to accepted
	/// </summary>
	public class SaveApprovalDecisionArgs : ApprovalDecisionArgs
	{
		/// <summary>
		/// Nullable, so a decision that is not set can be told apart from any enum value.
		/// </summary>
		public ApprovalDecisionEnum? CurrentApprovalDecision { get; set; }

		public bool CreateNewApprovalVersion { get; set; }
	}
}
