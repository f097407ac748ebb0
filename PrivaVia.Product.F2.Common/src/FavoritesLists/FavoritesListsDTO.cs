/*
 * Wraps a list of favorite entries. The parameterless form starts with an empty list.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.FavoritesLists
{
    public class FavoritesListsDTO
    {
        public List<FavoritesListDTO> Favorites { get; set; }

        public FavoritesListsDTO()
        {
            Favorites = new List<FavoritesListDTO>();
        }

        /// <summary>
        /// Keeps the given list by reference, null included, so later edits to that list show here.
        /// </summary>
        public FavoritesListsDTO(List<FavoritesListDTO> favorites)
        {
            Favorites = favorites;
        }
    }
}
