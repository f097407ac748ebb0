using PrivaVia.ErrorHandling;

namespace PrivaVia.F2.CSearch.Common
{
    /// <summary>
    /// Arguments for extracting dossier node ids from a search, adding a mode and a result cap to
    /// the base search arguments.
    /// </summary>
    public class ExtractDossierNodeIdsArgs : BaseSearchArgs
    {
        /// <summary>
        /// Used to manage extraction of FN IDs related to a search query.
        /// </summary>
        public enum ExtractMode
        {
            /// <summary>
            /// Extracts FN IDs from Dossiers and child nodes having the top <see cref="Max"/> relevance scores.
            /// </summary>
            ExtractFromTopSearcHits,
            /// <summary>
            /// Transfers all hits for the given search arguments.
            /// </summary>
            TransferAll
        }

        /// <summary>
        /// Max number of results we can extract.
        /// </summary>
        public const int MAXRESULTS = 10_001;

        /// <summary>
        /// A public field, not a property; it defaults to the first enum member,
        /// ExtractFromTopSearcHits.
        /// </summary>
        public ExtractMode Mode;

        /// <summary>
        /// Nbr of results to extract Dossier Nodeids from
        /// </summary>
        public int Max { get; set; }

        /// <summary>
        /// To avoid exceptions an empty constructor is needed
        /// </summary>
        public ExtractDossierNodeIdsArgs() { }

        /// <summary>
        /// Copies the base search settings through the base copy constructor, then sets the
        /// extraction-specific values.
        /// </summary>
        public ExtractDossierNodeIdsArgs(BaseSearchArgs copyFrom, ExtractMode mode, int max)
            : base(copyFrom)
        {
            Mode = mode;

            Max = max;
        }

        public override void Validate()
        {
            base.Validate();

            // Zero passes this check; only negative values are rejected, whatever the message
            // says.
            if (Max < 0) //Max == 0 can be useful. Cosmic search might not be needed if he wants all CSearch hits.
                throw new ValidationException("Max cannot be negative or zero");
            
            // Allowed range is 0 to 10 001 inclusive.
            if(Max > MAXRESULTS)
                throw new ValidationException("Max too big");
        }
    }
}
