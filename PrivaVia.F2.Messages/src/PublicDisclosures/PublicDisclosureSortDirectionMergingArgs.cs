/*
 * Same order as MergingPublicDisclosureSortDirection, so a cast by value keeps the names.
 */
namespace PrivaVia.F2.Messages.PublicDisclosures
{
    public enum PublicDisclosureSortDirectionMergingArgs
    {
        Ascending,
        Descending
    }
}
