/*
 * Marks an object that exposes a list of Link items for further information.
 */
using System.Collections.Generic;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
   public interface IHaveLinksForFurtherInformation
   {
      #region Members

      IList<Link> Links { get; }

      #endregion
   }
}
