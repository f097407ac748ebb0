/*
 * Sort direction for a key; Ascending comes first and is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Linq
{
   public enum SortKeyDirection
   {
      Ascending,
      Descending
   }
}
