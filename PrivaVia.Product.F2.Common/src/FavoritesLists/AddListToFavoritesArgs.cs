/*
 * Bundles three optional values: a nullable list reference id, a list id string and a nullable
 * MoveActions choice. Any of them may be null, and all are null after the parameterless
 * constructor.
 */
using System;

namespace PrivaVia.Product.F2.Common.FavoritesLists
{
    public class AddListToFavoritesArgs
    {
        public AddListToFavoritesArgs() { }

        public AddListToFavoritesArgs(long? listRefId, string moveListId, MoveActions? action)
        {
            ListRefId = listRefId;
            MoveListId = moveListId;
            Action = action;
        }

        public long? ListRefId { get; set; }
        public string  MoveListId { get; set; }
        public MoveActions? Action { get; set; }
    }
}
