/*
 * Unlike the add arguments, every member here is non-nullable. A parameterless instance therefore
 * holds zeros and the enum's zero value, not nulls.
 */
using System;

namespace PrivaVia.Product.F2.Common.FavoritesLists
{
    public class MoveFavoritesListArgs
    {
        public MoveFavoritesListArgs() { }

        public MoveFavoritesListArgs(long listRefId, long moveListId, MoveActions action)
        {
            ListRefId = listRefId;
            MoveListId = moveListId;
            Action = action;
        }


        public long ListRefId { get; set; }
        public long MoveListId { get; set; }
        public MoveActions Action { get; set; }
    }


}
