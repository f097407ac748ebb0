/*
 * Search arguments for a latest-documents list. Copy and SameSearch consider only MaxResults and
 * ListTitle, so Copy drops AllFields and comparisons ignore it.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class LatestDocumentsSearchArgs : ISearchArguments
    {
        public int MaxResults { get; set; }
        
        public string ListTitle { get; set; }
        
        public string AllFields { get; set; }
        
        public LatestDocumentsSearchArgs()
        {

        }

        public LatestDocumentsSearchArgs(int maxResult, string listTitle)
        {
            MaxResults = maxResult;
            ListTitle = listTitle;
        }

        public ISearchArguments Copy()
        {
            return new LatestDocumentsSearchArgs(MaxResults, ListTitle);
        }

        /// <summary>
        /// Returns false for null or for any other ISearchArguments type. Titles are compared with
        /// ordinary string equality.
        /// </summary>
        public bool SameSearch(ISearchArguments sa)
        {
            var newSA = sa as LatestDocumentsSearchArgs;
            return newSA != null && newSA.MaxResults == MaxResults && newSA.ListTitle == ListTitle;
        }

        /// <summary>
        /// This search never reports an active filter.
        /// </summary>
        public bool HasActiveFilter()
        {
            return false;
        }
    }
}
