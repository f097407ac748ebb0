/*
 * Suggestions are disabled, global, or drawn from a local cache refreshed at each client startup
 * or only the first.
 */
namespace PrivaVia.Product.F2.Common.SuggestionService
{
    public enum SuggestionMode
    {
        Disable, 
        Global, 
        LocalCacheUpdateOnEveryClientStartup, 
        LocalCacheOnlyUpdatedOnFirstClientStartup
    }
}
