/*
 * Result of a time registration query: the matching rows, their total duration in ticks, and a
 * flag for an exceeded hit limit.
 */
using System;
using PrivaVia.Product.F2.Common.UserInteraction;

namespace PrivaVia.Product.F2.Common.TimeTracker
{
  public class TimeRegistrationQueryDTO
  {
    public static readonly TimeRegistrationQueryDTO Empty;

    /// <summary>
    /// Empty is built once and shared by every caller, with a zero-length array and zero ticks; its
    /// properties must not be reassigned.
    /// </summary>
    static TimeRegistrationQueryDTO()
    {
       Empty = new TimeRegistrationQueryDTO
      {
        Registrations = new TimeRegistrationQueryItem[0],
        TotalDurationTicks = 0
      };
    }

    public TimeRegistrationQueryItem[] Registrations { get; set; }

    /// <summary>
    /// Duration in 100-nanosecond ticks; one hour is 36,000,000,000 ticks.
    /// </summary>
    public Int64 TotalDurationTicks { get; set; }
    public bool MaximumNumberOfHitsExceeded { get; set; }
  }
}
