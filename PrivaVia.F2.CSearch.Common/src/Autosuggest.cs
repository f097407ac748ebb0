/*
 * Data shapes for query autosuggest: each QuerySuggestionDTO pairs a suggested query with an
 * optional description and a source telling whether it came from a field name or from search
 * history, and AutoSuggestDTO wraps a list of them.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.CSearch.Common
{
    public class QuerySuggestionDTO
    {
        public string Query { get; set; }

        public string Desc { get; set; }

        public SuggestionSource Src { get; set; }

        public QuerySuggestionDTO() { }

        /// <summary>
        /// The description parameter defaults to null, so Desc stays null unless a caller passes
        /// one.
        /// </summary>
        public QuerySuggestionDTO(string suggestion, SuggestionSource source, string description = null)
        {
            Query = suggestion;

            Desc = description;

            Src = source;
        }
    }

    public enum SuggestionSource
    {
        FieldName,

        SearchHistory
    }


    public class AutoSuggestDTO
    {
        public List<QuerySuggestionDTO> Suggestions { get; set; }

        public AutoSuggestDTO() { }

        public AutoSuggestDTO(List<QuerySuggestionDTO> suggestions)
        {
            Suggestions = suggestions;
        }

        /// <summary>
        /// Every use of Empty shares this one instance and its one list.
        /// </summary>
        public readonly static AutoSuggestDTO Empty = new AutoSuggestDTO(new List<QuerySuggestionDTO>());
    }
}
