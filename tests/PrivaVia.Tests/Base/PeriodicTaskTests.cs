/*
 * Checks that PeriodicTask keeps running after its action throws. The first run throws, the second
 * sets the event, and the run count is read only after the task is disposed.
 */
using PrivaVia.PeriodicTasks;
using Xunit;

namespace PrivaVia.Tests.Base
{
    public class PeriodicTaskTests
    {
        [Fact]
        public void A_periodic_task_runs_again_after_an_action_that_threw()
        {
            int runs = 0;
            var ranTwice = new ManualResetEventSlim();
            var task = PeriodicTask.Start(() =>
            {
                if (Interlocked.Increment(ref runs) == 1)
                    throw new InvalidOperationException("first run fails");
                ranTwice.Set();
            }, TimeSpan.Zero, TimeSpan.FromSeconds(1));

            // The start delay is zero and the interval is one second, so the second run comes
            // about a second after the first. Disposing 100 ms after it stops the task before a
            // third run, which keeps runs at 2.
            Assert.True(ranTwice.Wait(TimeSpan.FromSeconds(10)));
            Thread.Sleep(100); // dispose between two runs
            task.Dispose();
            Assert.Equal(2, runs);
        }
    }
}
