/*
 * Carries every editable field of one existing time registration, plus its LastUpdated value, for
 * updating that registration.
 */
using System;

namespace PrivaVia.Product.F2.Common.TimeTracker
{
  public class UpdateSingleRegistrationArgs
  {
    public UpdateSingleRegistrationArgs()
    {
    }

    /// <summary>
    /// Puts comments before classification, unlike the property order; the seven arguments map one
    /// to one onto the properties.
    /// </summary>
    public UpdateSingleRegistrationArgs(long id, long caseNodeId, DateTime startTime, DateTime endTime, string comments, int? classification, DateTime lastUpdated)
    {
      Id = id;
      CaseNodeId = caseNodeId;
      StartTime = startTime;
      EndTime = endTime;
      Comments = comments;
      Classification = classification;
      LastUpdated = lastUpdated;
    }

    public long Id { get; set; }
    public long CaseNodeId { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string Comments { get; set; }
    public int? Classification { get; set; }
    public DateTime LastUpdated { get; set; }
  }
}
