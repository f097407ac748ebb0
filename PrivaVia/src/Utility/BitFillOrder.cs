/*
 * Whether bits are filled starting from the least or the most significant bit.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Utility
{
   public enum BitFillOrder
   {
      LsbFirst,
      MsbFirst
   }
}
