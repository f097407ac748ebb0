namespace PrivaVia.F2.CSearch.Common
{
    /// <summary>
    /// Arguments for autocompleter lookups; MaxHits stays null when the caller leaves the default
    /// to the engine.
    /// </summary>
    public class GetSuggestionsForAutoCompleterArgs
    { 
        /// <summary>
        /// The search string to use when looking up suggestions. The last part (after last space) will be considered the "current context",
        /// and a field selector must be the first part (at the beginning of SearchText of between spaces) of the "current context", 
        /// to indicate that further you want suggestions for the given field.
        /// </summary>
        public string SearchText { get; set; }

        /// <summary>
        /// The max number of suggestions. Default is 10. Max is 100.
        /// </summary>
        public int? MaxHits { get; set; }

        /// <summary>
        /// To avoid exceptions an empty constructor is needed
        /// </summary>
        public GetSuggestionsForAutoCompleterArgs() { }

        /// <param name="searchText">  
        /// The search string to use when looking up suggestions. The last part (after last space) will be considered the "current context",
        /// and a field selector must be the first part (at the beginning of SearchText of between spaces) of the "current context", 
        /// to indicate that further you want suggestions for the given field.</param>
        /// <param name="maxHits">Optional max number of suggestions to include in the result. Default is 10. Max is 100.</param>
        public GetSuggestionsForAutoCompleterArgs(string searchText, int? maxHits = null)
        {
            // No range check is done here; values outside what the documentation allows are not
            // rejected by this class.
            SearchText = searchText;

            MaxHits = maxHits;
        }
    }
}
