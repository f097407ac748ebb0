/*
 * Combines the standard and custom foundation caches, each a file-watching parser created once in
 * the static constructor and shared by all instances. Listing returns custom foundations ahead of
 * standard ones. Lookup by name checks custom first, so a custom foundation shadows a standard one
 * with the same id.
 */
namespace PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation.Repositories
{
    using System.Collections.Generic;
    using System.Linq;
    using PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation.Parsers;
    using PrivaVia.ErrorHandling;
    using PrivaVia.Functional;
    using PrivaVia.Log;
    using PrivaVia.Utility;
    using global::CPort.Domain.Foundation;

    /// <summary>
    /// The repository for fetching report foundations
    /// </summary>
    internal sealed class FoundationRepository : IFoundationRepository
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FoundationRepository));

        private static StandardReportFoundationParser StandardFoundationCache { get; } 
        private static CustomReportFoundationParser CustomFoundationCache { get; } 
        
        static FoundationRepository()
        {
            StandardFoundationCache = new StandardReportFoundationParser();   
            CustomFoundationCache = new CustomReportFoundationParser();
        }

        /// <inheritdoc />
        public IEnumerable<FoundationDefinition> Get()
        {
            var standardFoundations = StandardFoundationCache.GetCollection().Items;
            var customFoundations = CustomFoundationCache.GetCollection().Items;
            // Union also removes items that compare equal, so an item present in both caches
            // appears only once.
            return customFoundations.Cast<FoundationDefinition>().Union(standardFoundations);
        }

        /// <inheritdoc />
        public Surely<FoundationDefinition> Get(string name)
        {
            Maybe<FoundationDefinition> customReport = CustomFoundationCache.GetElement(name, false);
            if (customReport.HasValue)
                return customReport.Value.ToSurely();
            
            Maybe<FoundationDefinition> standardReport = StandardFoundationCache.GetElement(name, false);
            if (standardReport.HasValue)
                return standardReport.Value.ToSurely();
            
            // A name found in neither cache throws instead of returning an empty result, so
            // callers must handle MissingResourceException.
            throw new MissingResourceException(_("No Foundation Exists for name; {0}", name));
        }
    }
}
