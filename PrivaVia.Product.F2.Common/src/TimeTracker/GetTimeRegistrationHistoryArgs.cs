/*
 * Carries the id of the time registration whose history is requested; the parameterless
 * constructor leaves that id at 0.
 */
namespace PrivaVia.Product.F2.Common.TimeTracker
{
  public class GetTimeRegistrationHistoryArgs
  {
    public GetTimeRegistrationHistoryArgs()
    {
    }

    public GetTimeRegistrationHistoryArgs(long timeRegistrationId)
    {
      TimeRegistrationId = timeRegistrationId;
    }

    public long TimeRegistrationId { get; set; }
  }
}
