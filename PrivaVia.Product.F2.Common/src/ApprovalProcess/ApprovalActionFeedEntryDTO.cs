namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
	/// <summary>
	/// An entry of an approval process's action feed.
	/// </summary>
	public class ApprovalActionFeedEntryDTO
	{
	}
}
