using PrivaVia.ErrorHandling;

namespace PrivaVia.F2.CSearch.Common
{
    /// <summary>
    /// Common search arguments, copied into derived argument types and checked by Validate before
    /// use.
    /// </summary>
    public class BaseSearchArgs
    {
        /// <summary>
        /// Different types of sorting orders
        /// </summary>
        public enum SortOrderType
        {
            /// <summary>
            /// Sort results by "priority" (F2's ranking function).
            /// </summary>
            Priority,

            /// <summary>
            /// Sort results by LastChanged %  SystemMessageCreatedDate % NoteLastEntryCreatedDate % ChatLastEntryCreatedDate
            /// </summary>
            LastUpdated
        }

        /// <summary>
        /// The query string. This is similar to the query strings you use with Google.
        /// </summary>
        public string SearchString { get; set; }

        /// <summary>
        /// What sort oder to use.
        /// </summary>
        public SortOrderType SortOrder { get; set; }

        /// <summary>
        /// If true the results will be sorted descending. If false results will be sorted ascending.
        /// Note that sorting ascending on <see cref="SortOrderType.Priority"/> is not supported and that attempts to do so will result in an error.
        /// </summary>
        public bool SortDescending { get; set; }

        /// <summary>
        /// Used to reduce hit set to selected facet values.
        /// </summary>
        public SelectedFacetsDTO SelectedFacets { get; set; }

        /// <summary>
        /// If not synomys. There needs to be synomys loaded curreciliry allso.
        /// </summary>
        public bool EnableSynonyms { get; set; }

        /// <summary>
        /// F2 does not support fuzzy search yet. This setting will be ignored until it has been implemented.
        /// </summary>
        public bool UseFuzzySearch { get; set; }

        /// <summary>
        /// Defaults all properties to most common values
        /// </summary>
        public BaseSearchArgs()
        {
            // SearchString starts as empty rather than null, so a default instance already passes
            // the normalization step.
            SearchString = string.Empty;
            SortOrder = SortOrderType.Priority;
            // Descending is required with Priority, so these two defaults together pass Validate.
            SortDescending = true;

            EnableSynonyms = false;
            UseFuzzySearch = false;
        }

        //We are not doing shallow copying when inheriting 
        public BaseSearchArgs(BaseSearchArgs copyFrom)
        {
            // Strings and enums are copied by value; only SelectedFacets needs a new instance to
            // avoid sharing.
            SearchString = copyFrom.SearchString;

            SortOrder = copyFrom.SortOrder;
            SortDescending = copyFrom.SortDescending;

            // Null stays null; otherwise a new outer list is built, though the SelectedFacetDTO
            // items in it are still shared.
            SelectedFacets = copyFrom.SelectedFacets != null
                ? new SelectedFacetsDTO(copyFrom.SelectedFacets)
                : null;

            EnableSynonyms = copyFrom.EnableSynonyms;
            UseFuzzySearch = copyFrom.UseFuzzySearch;
        }

        /// <summary>
        /// Validate properties. This method is typically called from endpoints that we are exposing to the external world before passing the args to the engine.
        /// </summary>
        public virtual void Validate()
        {
            // Null is allowed here and is only turned into an empty string by
            // ValidateAndNormalize; a 1001-character string fails.
            if (SearchString is not null && SearchString.Length > 1000)
                throw new ValidationException("SearchString too long");

            // Priority only sorts descending, so Priority with SortDescending false is rejected.
            if (SortOrder == SortOrderType.Priority && !SortDescending)
                throw new ValidationException("When sorting by priority SortDescending must be true");
        }

        /// <summary>
        /// Validate properties and normalize if possible. This method is typically called from endpoints that we are exposing to the external world before passing the args to the engine.
        /// </summary>
        public void ValidateAndNormalize()
        {
            // Validation runs first, so a null SearchString reaches the null check below only
            // after passing, and invalid input is never normalized.
            Validate();

            if(SearchString is null)
                SearchString = "";
        }
    }
}
