/*
 * Lists the CPort event kinds, with None as the zero default.
 */
namespace PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Logging
{
  public enum CPortEventType
  {
    None = 0,
    Create = 1,
    Fetch = 2,
    FetchUnsaved = 3,
    Update = 4,
    Delete = 5,
    DeleteFailed = 6
  }
}
