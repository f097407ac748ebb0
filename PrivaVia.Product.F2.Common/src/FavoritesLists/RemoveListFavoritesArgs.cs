/*
 * Carries only the list reference id of the favorite to remove; it defaults to 0.
 */
namespace PrivaVia.Product.F2.Common.FavoritesLists
{
    public class RemoveListFavoritesArgs
    {
        public RemoveListFavoritesArgs() { }

        public RemoveListFavoritesArgs(long listRefId)
        {
            ListRefId = listRefId;
        }

        public long ListRefId { get; set; }

    }
}
