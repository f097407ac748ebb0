/*
 * Maps a StandardSearch value to the SearchTypes value that the search uses.
 */
namespace PrivaVia.Product.F2.Common.SavedSearches
{
    public static class StandardSearchExtensions
    {
        public static SearchTypes ToSearchType(this StandardSearch standardSearch)
        {
            switch (standardSearch)
            {
                case StandardSearch.Binned:
                    return SearchTypes.Binned;
                case StandardSearch.Private:
                    return SearchTypes.Private;
                case StandardSearch.Library:
                    return SearchTypes.Library;
                // Everywhere maps to Any, not to a member of the same name.
                case StandardSearch.Everywhere:
                    return SearchTypes.Any;
                // Every value not listed above, including undefined enum values, maps to Normal.
                default:
                    return SearchTypes.Normal;
            }
        }
    }
}
