/*
 * Abstract root of cleaning-list requests, carrying only the list id.
 */
namespace PrivaVia.Product.F2.Common.CleaningLists.Args
{
	public abstract class CleaningListArgsBase
	{
		public long CleaningListId { get; set; }
	}
}
