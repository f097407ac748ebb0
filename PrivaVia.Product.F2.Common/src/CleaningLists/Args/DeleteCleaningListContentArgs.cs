/*
 * Request with list id, item node ids and a report flag.
 */
namespace PrivaVia.Product.F2.Common.CleaningLists.Args
{
	public class DeleteCleaningListContentArgs : CleaningListAndItemsArgsBase
	{
		public bool CreateCleaningReport { get; set; }
	}
}
