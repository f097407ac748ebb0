/*
 * Report request using only the inherited list id and item ids.
 */
namespace PrivaVia.Product.F2.Common.CleaningLists.Args
{
	public class GenerateCleaningListReportArgs : CleaningListAndItemsArgsBase
	{
	}
}
