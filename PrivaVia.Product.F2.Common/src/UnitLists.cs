/*
 * Pairs a unit party with three saved searches. None of them is initialized, so any of them may be
 * null.
 */
namespace PrivaVia.Product.F2.Common
{
    public class UnitLists
    {
        public EsdhParty Unit { get; set; }
        public SavedSearch Inbox { get; set; }
        public SavedSearch Desktop { get; set; }
        public SavedSearch Archive { get; set; }
    }
}
