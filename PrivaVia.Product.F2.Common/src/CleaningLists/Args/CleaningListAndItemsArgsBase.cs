/*
 * Abstract base adding a list of item node ids to the cleaning list id.
 */
namespace PrivaVia.Product.F2.Common.CleaningLists.Args
{
	public abstract class CleaningListAndItemsArgsBase : CleaningListArgsBase
	{		
		public List<long> CleaningListItemNodeIds { get; set; }
	}
}
