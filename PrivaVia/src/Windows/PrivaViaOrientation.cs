/*
 * Layout orientation, horizontal or vertical; Horizontal is the default value.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Windows
{
   public enum PrivaViaOrientation
   {
      Horizontal,

      Vertical,
   }
}
