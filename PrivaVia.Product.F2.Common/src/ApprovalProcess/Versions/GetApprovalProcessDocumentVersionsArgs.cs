namespace PrivaVia.Product.F2.Common.ApprovalProcess.Versions
{
	/// <summary>
	/// The id selects the set of versions whose documents are returned.
	/// </summary>
	public class GetApprovalProcessDocumentVersionsArgs
	{
		/// <summary>
		/// Id for the close to approval process version table
		/// </summary>
		public long ApprovalProcessId { get; set; }
	}
}
