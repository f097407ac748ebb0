namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// One search of the user's search history, with its arguments read back.
    /// </summary>
    public class F2SearchEntry
    {
        public long Id { get; set; }
        public F2DossierSearchArguments SearchArguments { get; set; }
        public string SearchScopeId { get; set; }
        public string SearchScopeName { get; set; }

        public F2SearchEntry(long id, F2DossierSearchArguments searchArguments, string searchScopeId, string searchScopeName)
        {
            Id = id;
            SearchArguments = searchArguments;
            SearchScopeId = searchScopeId;
            SearchScopeName = searchScopeName;
        }
    }
}
