/*
 * Pairs a party property name with a SpaceDelimiter string for web searches.
 */
namespace PrivaVia.Product.F2.Common.RelatedSearch
{
    public class PartyWebSearchPropertyDTO
    {
        public string PartyProperty { get; set; }
        public string SpaceDelimiter { get; set; }
    }
}
