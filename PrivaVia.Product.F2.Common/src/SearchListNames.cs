/*
 * Gives fixed names for four built-in saved-search lists. Each name is a constant string ending in
 * the "#SavedSearch" suffix.
 */
namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// The names have getters only, so no caller can change them.
    /// </summary>
    public static class SearchListNames
    {
        public static string MyPrivateDossiersListName
        {
            get
            {
                return "My private dossiers#SavedSearch";
            }
        }
        public static string LibraryListName
        {
            get
            {
                return "Library#SavedSearch";
            }
        }
        public static string MyDeletedDossiersListName
        {
            get
            {
                return "My deleted dossiers#SavedSearch";
            }
        }
        public static string SearchEverywhereListName
        {
            get
            {
                return "Search everywhere#SavedSearch";
            }
        }
    }
}
