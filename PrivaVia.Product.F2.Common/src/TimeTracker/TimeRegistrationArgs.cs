/*
 * Describes one time registration: its case node, an optional classification id, start and end
 * times, and comments.
 */
using System;

namespace PrivaVia.Product.F2.Common.TimeTracker
{
  public class TimeRegistrationArgs
  {
    public long CaseNodeId { get; set; }
    public int? ClassificationId { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string Comments { get; set; }
  }
}
