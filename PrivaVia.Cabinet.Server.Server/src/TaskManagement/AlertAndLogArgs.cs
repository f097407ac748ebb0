/*
 * Holds who triggered an action and whether alerts are suppressed; SuppressAlerts keeps log
 * entries from being flagged as unseen alerts.
 */
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
  public class AlertAndLogArgs
  {
    public string Caller { get; set; }
    public bool SuppressAlerts { get; set; }

    public AlertAndLogArgs(string caller, bool suppressAlerts)
    {
      Caller = caller;
      SuppressAlerts = suppressAlerts;
    }
  }
}
