/*
 * Describes one favorite entry by a numeric Id, a string ListId and an int Index.
 */
using System;

namespace PrivaVia.Product.F2.Common.FavoritesLists
{
    public class FavoritesListDTO
    {
        #region Properties

        public long Id { get; set; }

        public string ListId { get; set; }

        public int Index { get; set; }
        #endregion

    }
}
