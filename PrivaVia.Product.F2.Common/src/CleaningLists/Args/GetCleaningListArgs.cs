/*
 * Fetch request using only the inherited cleaning list id.
 */
namespace PrivaVia.Product.F2.Common.CleaningLists.Args
{
	public class GetCleaningListArgs : CleaningListArgsBase
	{
	}
}
