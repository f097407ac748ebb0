using PrivaVia.Log;
using System;

namespace PrivaVia.PeriodicTasks
{
  /// <summary>
  /// Facilitator for periodic tasks.
  /// </summary>
  public static class PeriodicTask
  {
    /// <summary>
    /// Stars a periodic background worker that will execute once and then afterwards each interval.
    /// At periodicAction.
    /// </summary>
    /// <param name="periodicAction"></param>
    /// <param name="dueTime">Time first execution</param>
    /// <param name="executionPeriod">Time between subsequent executions</param>
    /// <returns></returns>
    public static IDisposable Start(Action periodicAction, TimeSpan dueTime, TimeSpan executionPeriod)
    {
      // The caller owns the returned runner, and disposing it stops further runs. Each period is
      // measured from the end of the previous run.
      return new PeriodicTaskRunner(periodicAction, dueTime, executionPeriod);
    }
  }
}
