/*
 * A health-check failure for a slave whose running time passed its limit; the message names the
 * slave and the time, and no task is attached.
 */
using System;
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Conversion
{
    public class RunningTimeLimitExceededException : HealthCheckFailedException
    {
        /// <summary>
        /// The format arguments are swapped, so {1} is the slave id and {0} the running time; slave
        /// must not be null, since its SlaveId is read.
        /// </summary>
        public RunningTimeLimitExceededException(TimeSpan runningTime, ISlaveInfo slave, Exception innerException)
            : base(string.Format("Slave {1} has run for {0}, past its limit", runningTime, slave.SlaveId), slave, null, innerException)
        {
        }
    }
}
