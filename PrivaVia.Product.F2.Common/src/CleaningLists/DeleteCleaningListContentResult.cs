/*
 * Reuses the base mass operation and report node ids without adding members.
 */
namespace PrivaVia.Product.F2.Common.CleaningLists;

public class DeleteCleaningListContentResult : CleaningListMassOperationPreparationBase
{
        
}
