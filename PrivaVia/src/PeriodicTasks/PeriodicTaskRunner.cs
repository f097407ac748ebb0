using PrivaVia.Log;
using System;
using System.Threading;

namespace PrivaVia.PeriodicTasks
{
  /// <summary>
  /// A periodic timer that will not start a new execution before the previous job has completed.
  /// </summary>
  public class PeriodicTaskRunner : IDisposable
  {
    private static readonly ILog Logger = LogManager.GetLogger(typeof(PeriodicTaskRunner));

    private readonly Action PeriodicAction;
    private readonly TimeSpan ExecutionPeriod;
    private readonly Timer InternalTimer;

    public PeriodicTaskRunner(Action periodicAction, TimeSpan dueTime, TimeSpan executionPeriod)
    {
      PeriodicAction = periodicAction;
      ExecutionPeriod = executionPeriod;

      // The timer is created disarmed because the callback reads InternalTimer, which is
      // unassigned until this constructor call returns.
      InternalTimer = new Timer(o =>
      {
        try
        {
          PeriodicAction();
        }
        catch (Exception ex)
        {
          // The exception is logged and swallowed, so one failing run does not end the schedule.
          Logger.Warn("Exception occured in periodic task", ex);
        }
        finally
        {          
          // Re-enable the timer.
          try
          {
            // A one-shot rearm means the next run cannot start until this one has finished, so
            // runs never overlap.
            InternalTimer.Change(ExecutionPeriod, Timeout.InfiniteTimeSpan);
          }
          catch (ObjectDisposedException)
          {
            // The runner was disposed while the action was executing.
          }
        }
      }, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
      // Arming happens only after InternalTimer is assigned.
      InternalTimer.Change(dueTime, Timeout.InfiniteTimeSpan);
    }

    public void Dispose()
    {
      InternalTimer.Dispose();
    }
  }
}
