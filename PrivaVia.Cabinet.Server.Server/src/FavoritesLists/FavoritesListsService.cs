/*
 * Runs the current user's favorites operations and returns the full ordered list after every
 * change. The user is resolved from the container once in the constructor. Every lookup by row id
 * goes through GetOwnFavorite, which treats rows of other users as missing. Inserts and moves open
 * a slot by shifting every index from some point upward by one, then write the row into that slot,
 * so indices can grow and leave gaps and are never compacted.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.FavoritesLists;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.FavoritesLists
{
    public class FavoritesListsService
    {
        private static LocalizeFormatDelegate Localizer = FileLocalizer.Default.Localize;

        private ICurrentUserInformation CurrentUserInformation { get; set; }
        private FavoritesListsHandler Handler { get; set; }

        public FavoritesListsService()
        {
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            Handler = new FavoritesListsHandler();
        }

        public FavoritesListsDTO GetUserFavorites()
        {
            var favorites = new FavoritesListsDTO();
            var handlerFavorites = Handler.GetFavorites(CurrentUserInformation.CurrentUserId);

            // Sorting happens in memory, so gaps in the indices do not affect order, and rows with
            // equal indices keep the handler's order because OrderBy is stable.
            foreach (var item in handlerFavorites.OrderBy(i => i.Index))
            {
                favorites.Favorites.Add(Convert(item));
            }

            return favorites;
        }

        private FavoritesListDTO Convert(FavoritesList item)
        {
            var dto = new FavoritesListDTO();
            dto.Index = item.Index;
            dto.ListId = item.ListId;
            dto.Id = item.Id;

            return dto;
        }

        private FavoritesList GetOwnFavorite(long id)
        {
            var item = Handler.Get(id);
            // The same exception covers a missing row and another user's row, so the caller cannot
            // tell the two apart.
            if (item == null || item.UserId != CurrentUserInformation.CurrentUserId)
                throw new MissingResourceException(Localizer("The list does not exist in the favorites of the current user."));

            return item;
        }

        public FavoritesListsDTO RemoveListFromFavorites(RemoveListFavoritesArgs args)
        {
            try
            {
                var item = GetOwnFavorite(args.ListRefId);
                Handler.Remove(item.Id);
            }
            catch (MissingResourceException e)
            {
                // wrap the error in a MissingResourceException with a message that the user understands
                throw new MissingResourceException(Localizer(@"The list does not exist in the database, it must have been removed behind your back, perhaps by another user acting on your behalf. Restart the client to get the favorites updated."), e);
            }

            return GetUserFavorites();
        }

        public FavoritesListsDTO AddListToFavorites(AddListToFavoritesArgs args)
        {
            var index = 0;
            // Without a reference list the new row is appended at the highest index plus one, or
            // at 0 when the user has no favorites.
            if (!args.ListRefId.HasValue)
                index = Handler.GetNextIndex(CurrentUserInformation.CurrentUserId);
            else
            {
                var item = GetOwnFavorite(args.ListRefId.Value);

                // Before takes the reference's index and shifts the reference and everything after
                // it: with rows at 0, 1 and 2, inserting before index 1 leaves the old rows at 0,
                // 2 and 3 and puts the new row at 1. After takes the reference's index plus one.
                // Any other action keeps index 0 and shifts nothing.
                if (args.Action == MoveActions.Before)
                {
                    index = item.Index;
                    Handler.IncrementIndex(index, int.MaxValue, CurrentUserInformation.CurrentUserId);
                }
                else if (args.Action == MoveActions.After)
                {
                    index = item.Index + 1;
                    Handler.IncrementIndex(index, int.MaxValue, CurrentUserInformation.CurrentUserId);
                }
            }

            Handler.Create(args.MoveListId, index, CurrentUserInformation.CurrentUserId);

            return GetUserFavorites();
        }

        public FavoritesListsDTO Move(MoveFavoritesListArgs args)
        {
            // Both the moved row and the reference row must belong to the current user.
            var move = GetOwnFavorite(args.MoveListId);
            var next = GetOwnFavorite(args.ListRefId);

            switch (args.Action)
            {
                case MoveActions.Before:
                    // The range from next.Index on covers the moved item wherever it sits. It may
                    // also shift the moved row's own stored index, but that is overwritten by the
                    // update below.
                    Handler.IncrementIndex(next.Index, int.MaxValue, CurrentUserInformation.CurrentUserId);
                    move.Index = next.Index;
                    break;

                case MoveActions.After:
                    // With A at 0, B at 1 and C at 2, moving A after B gives A index 2 and shifts
                    // C to 3; A's stored 0 is outside the range, so the result is B at 1, A at 2,
                    // C at 3.
                    move.Index = next.Index + 1;
                    Handler.IncrementIndex(move.Index, int.MaxValue, CurrentUserInformation.CurrentUserId);
                    break;
            }

            // Writes the moved row as it was read, with only Index changed; any other action saves
            // it unchanged.
            Handler.Update(move);

            return GetUserFavorites();
        }
    }
}
