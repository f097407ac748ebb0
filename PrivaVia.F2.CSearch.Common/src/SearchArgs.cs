using PrivaVia.ErrorHandling;

namespace PrivaVia.F2.CSearch.Common
{
    /// <summary>
    /// Full search arguments with paging, highlighting and access control on top of the base
    /// arguments.
    /// </summary>
    public class SearchArgs : BaseSearchArgs
    {
        /// <summary>
        /// Selects which object types and content a search may expose.
        /// </summary>
        public enum AccessControlType
        {
            /// <summary>
            /// Results may contain hits for all requested object types
            /// </summary>
            Full,
            /// <summary>
            /// Currenctly used by F2 Web Client. Will  never include hits for Chat, Notes or SystemMessages. SystemMessages content will always be blanked 
            /// </summary>
            DisabledForGDPR
        }

        /// <summary>
        /// If you want to control highlighting in detail. Default is no control. If you like to, you may instruct here on which fields you
        /// like to highlight (defaults to Title disabled. Content enabled). You may in addition decide on some details on the highlighting.
        /// </summary>
        public class HighlighterSettings
        {
            /// <summary>
            /// Whether to allow highlighting for the title field. NOTE: Must be in search results for hit too.
            /// Defaults to true.
            /// </summary>
            public bool HighlightTitle { get; set; }

            /// <summary>
            /// Whether to allow highlighting for the content field. NOTE: Must be in search results for hit too.
            /// Defaults to true.
            /// </summary>
            public bool HighlightContent { get; set; }

            /// <summary>
            /// Maximum number of characters to use from a title fragment to build up highlighted title.
            /// Defaults to null. Please note that this field is also inconsistent with other fields wrt index analysis.
            /// </summary>
            public int? TitleFragmentLength { get; set; }

            /// <summary>
            /// Maximum number of title fragments to create for highlighted title.
            /// Defaults to null. A reasonable value may be 1 or 2.
            /// </summary>
            public int? TitleMaxNumberOfFragments { get; set; }

            /// <summary>
            /// Maximum number of characters to use from a content fragment when creating highlighted content.
            /// Defaults to null. A reasonable value might be 200  400.
            /// </summary>
            public int? ContentFragmentLength { get; set; }

            /// <summary>
            /// Maximum number of content fragments to create for highlighted content.
            /// Defaults to null. A reasonable value might be 1  5.
            /// </summary>
            public int? ContentMaxNumberOfFragments { get; set; }

            /// <summary>
            /// How many chars of content to analyze when building highlights. Default will analzyse only 1st 2500 chars.
            /// Larger or smaller values might be desired.
            /// </summary>
            public int? ContentMaxFieldLengthForHighlighting { get; set; }

            /// <summary>
            /// Both fields start enabled; the numeric limits stay null, which skips their checks in
            /// Validate.
            /// </summary>
            public HighlighterSettings()
            {
                HighlightTitle = true;
                HighlightContent = true;
            }

            /// <summary>
            /// All members are value types, so this copy shares nothing with the source.
            /// </summary>
            public HighlighterSettings(HighlighterSettings copyfrom)
            {
                HighlightTitle = copyfrom.HighlightTitle;

                HighlightContent = copyfrom.HighlightContent;

                TitleFragmentLength = copyfrom.TitleFragmentLength;

                TitleMaxNumberOfFragments = copyfrom.TitleMaxNumberOfFragments;

                ContentFragmentLength = copyfrom.ContentFragmentLength;

                ContentMaxNumberOfFragments = copyfrom.ContentMaxNumberOfFragments;

                ContentMaxFieldLengthForHighlighting = copyfrom.ContentMaxFieldLengthForHighlighting;
            }
        }

        /// <summary>
        /// How many hits per page. Hits is short fixed array element sizes, so there is no need to be too eager here. Must be between 1 and KMaxPageSize.
        /// The default is 10.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Which page to return (result will contain state about number of pages and which is returned) Pages start present index 1 (not 0)
        /// </summary>
        public int CurrentPageNumber { get; set; }

        /// <summary>
        /// When false, Facets in the result is left out.
        /// </summary>
        public bool IncludeFacetsInResult { get; set; }

        /// <summary>
        /// Optional fine grained tuning of highlighting logic
        /// </summary>
        public HighlighterSettings Highligting { get; set; }

        /// <summary>
        /// How many chars of content a search result fragment may contain.
        /// Content exceeding this size will be replaced with ellipses (not archived yet), but highlighting will be performed - configurable via HighlighterSettings
        /// </summary>
        public int MaxFieldContentLength { get; set; }

        /// <summary>
        /// If set to false last query will not be saved in the lookup history, and therfore not be used for autoSuggest.
        /// </summary>
        public bool SaveSearchForAutoSuggest { get; set; }

        /// <summary>
        /// To control which user group may be logically offended when doing search.
        /// </summary>
        public AccessControlType AccessControl { get; set; }

        /// <summary>
        /// Defaults all properties to most common values
        /// </summary>
        public SearchArgs()
        {
            // Page numbering starts at 1; this default fits the 1 to 100 range Validate requires.
            PageSize = 10;

            CurrentPageNumber = 1;

            IncludeFacetsInResult = false;

            // Null means no highlight tuning and skips all highlight checks.
            Highligting = null;

            MaxFieldContentLength = 500;

            SaveSearchForAutoSuggest = true;

            AccessControl = AccessControlType.Full;
        }

        /// <summary>
        /// Deep-copies Highligting so changing the copy leaves the source untouched.
        /// </summary>
        public SearchArgs(SearchArgs copyFrom)
            : base(copyFrom)
        {
            PageSize = copyFrom.PageSize;

            CurrentPageNumber = copyFrom.CurrentPageNumber;

            IncludeFacetsInResult = copyFrom.IncludeFacetsInResult;

            // Null stays null; otherwise a new settings object is made.
            Highligting = copyFrom.Highligting != null
                ? new HighlighterSettings(copyFrom.Highligting)
                : null;

            MaxFieldContentLength = copyFrom.MaxFieldContentLength;

            SaveSearchForAutoSuggest = copyFrom.SaveSearchForAutoSuggest;

            AccessControl = copyFrom.AccessControl;
        }

        public override void Validate()
        {
            // Base checks run first, so length and sort errors are reported before paging errors.
            base.Validate();

            // Valid PageSize range is 1 to 100 inclusive.
            if (PageSize > 100)
                throw new ValidationException("PageSize too big");

            if (PageSize <= 0)
                throw new ValidationException("PageSize must be at least 1");

            // Zero passes this check even though pages are documented as starting at 1.
            if (CurrentPageNumber < 0)
                throw new ValidationException("CurrentPageNumber cannot be negative");

            if (MaxFieldContentLength < 0)
                throw new ValidationException("MaxDocumentContentLength cannot be negative");

            if (Highligting != null)
            {
                if (Highligting.HighlightTitle)
                {
                    // Lifted comparisons on int? are false for null, so an unset limit passes and
                    // only a set value below 1 fails.
                    if (Highligting.TitleFragmentLength < 1)
                        throw new ValidationException("TitleFragmentLength must be at least one");

                    if (Highligting.TitleMaxNumberOfFragments < 1)
                        throw new ValidationException("TitleMaxNumberOfFragments must be at least one");
                }

                // Content limits are only checked when content highlighting is on; otherwise any
                // values pass.
                if (Highligting.HighlightContent)
                {
                    if (Highligting.ContentFragmentLength < 1)
                        throw new ValidationException("ContentFragmentLength must be at least one");

                    if (Highligting.ContentMaxNumberOfFragments < 1)
                        throw new ValidationException("ContentMaxNumberOfFragments must be at least one");

                    // Null passes; a set value of 99 fails, while 100 is accepted.
                    if (Highligting.ContentMaxFieldLengthForHighlighting < 100)
                        throw new ValidationException("ContentMaxFieldLengthForHighlighting must be at least 100");
                }
            }
        }
    }
}
