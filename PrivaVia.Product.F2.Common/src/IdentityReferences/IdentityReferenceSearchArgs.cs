/*
 * Searches one kind of reference by text, with a count of results to fetch.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferenceSearchArgs
{
    public IdentityReferenceItemType Key { get; set; }
    public string SearchText { get; set; }
    public int NumbersToFetch { get; set; }
}
