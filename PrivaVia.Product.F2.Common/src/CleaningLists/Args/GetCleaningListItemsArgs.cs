/*
 * Item fetch request; it holds just the inherited list id.
 */
namespace PrivaVia.Product.F2.Common.CleaningLists.Args
{
	public class GetCleaningListItemsArgs : CleaningListArgsBase
	{
	}
}
