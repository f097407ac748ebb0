/*
 * Supplies the current DateTime through Now.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Utility
{
   public interface IDateTimeProvider
   {
      DateTime Now { get; }
   }
}
