using System.Collections.Generic;

namespace PrivaVia.F2.CSearch.Common
{
    /// <summary>
    /// A list og possible suggestions from auto completer for the given context
    /// </summary>
    public class AutoCompleterSuggestionsDTO
    {
        /// <summary>
        /// Shared instance with a mutable list; anything added to Suggestions on Empty is seen by
        /// every caller that returns it.
        /// </summary>
        public static readonly AutoCompleterSuggestionsDTO Empty =
            new AutoCompleterSuggestionsDTO()
            {
                LocalizedFieldName = string.Empty,
                FieldDescription = string.Empty,
                Suggestions = new List<SuggestionDTO>()
            };

        /// <summary>
        /// The suggestions
        /// </summary>
        public List<SuggestionDTO> Suggestions { get; set; }

        /// <summary>
        /// the localized name (whole fieldname if field selector) for context/fieldname (output language)
        /// </summary>
        public string LocalizedFieldName { get; set; }

        /// <summary>
        /// the localized description for context/fieldname if any (output language)
        /// </summary>
        public string FieldDescription { get; set; }
    }

    /// <summary>
    /// One entry shown in the autocompleter, pairing what the user sees with the text that is
    /// appended to the query when it is picked.
    /// </summary>
    public class SuggestionDTO
    {
        /// <summary>
        /// The suggestion as it shall be presented in the user interface
        /// </summary>
        public string DisplayText { get; set; }

        /// <summary>
        /// The suggestion as it shall appended to original query string. To be used when a suggestion is selected to build new query.
        /// </summary>
        public string AppendToQueryText { get; set; }

        /// <summary>
        /// Parameterless constructor kept so serializers can create the object and fill the
        /// setters.
        /// </summary>
        public SuggestionDTO() { }

        public SuggestionDTO(string displayText, string appendToQueryText)
        {
            DisplayText = displayText;

            AppendToQueryText = appendToQueryText;
        }
    }
}
