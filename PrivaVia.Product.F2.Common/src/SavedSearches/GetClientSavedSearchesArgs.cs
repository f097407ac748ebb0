/*
 * Carries the optional DocId that is passed when saved searches are fetched.
 */
namespace PrivaVia.Product.F2.Common.SavedSearches
{


    public class GetClientSavedSearchesArgs
    {
        public int? DocId { get; set; }
    }
}
