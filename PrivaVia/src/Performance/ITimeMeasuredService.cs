/*
 * Lets a service report a measured duration as a TimeSpan.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Performance
{
   public interface ITimeMeasuredService
   {
      // Elapsed execution time
      TimeSpan Elapsed { get; }
   }
}
