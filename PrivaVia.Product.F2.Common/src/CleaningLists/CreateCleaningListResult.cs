/*
 * Returns the id of a newly created cleaning list.
 */
namespace PrivaVia.Product.F2.Common.CleaningLists;

public class CreateCleaningListResult
{
    public long CleaningListId { get; set; }
}
