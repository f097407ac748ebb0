/*
 * Ascending is 0 and Descending is 1, matching PublicDisclosureSortDirectionMergingArgs.
 */
namespace PrivaVia.F2.Messages.PublicDisclosures
{
    public enum MergingPublicDisclosureSortDirection
    {
        Ascending,
        Descending
    }
}
