namespace PrivaVia.Product.F2.Common.ApprovalProcess.Versions
{
	/// <summary>
	/// The id selects which process's versions are returned.
	/// </summary>
	public class GetApprovalProcessVersionsArgs
	{
		/// <summary>
		/// Id for the close-to-approval-process-version id table, used to get all the versioned stepvisibility table
		/// </summary>
		public long ApprovalProcessId { get; set; }
	}
}
