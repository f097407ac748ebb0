/*
 * Filter for time registration queries by case, worker, date range and classification.
 */
using System;

namespace PrivaVia.Product.F2.Common.TimeTracker
{
  public class TimeRegistrationQueryArgs
  {
    public TimeRegistrationQueryArgs()
    {
      // Classification is an int, so it can hold a real classification id or a negative sentinel;
      // a new query starts at -1, DontCare.
      Classification = (int)ClassificationSearchInfo.DontCare;
    }

    public long? CaseNodeId { get; set; }
    public int? WorkerUserId { get; set; }
    public DateTime? DateStart { get; set; }
    public DateTime? DateEnd { get; set; }
    public int Classification { get; set; }

    public enum ClassificationSearchInfo
    {
      Undefined = -2,
      DontCare = -1
      //Positive numbers mean known classification id
    }
  }
}
