/*
 * A health-check failure for a slave that went past its job-count limit; no task is attached.
 */
using System;
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Conversion
{
    public class SlaveJobsProcessedLimitExceededException : HealthCheckFailedException
    {
        /// <summary>
        /// The format arguments are swapped, so {1} is the slave id and {0} the job count; slave
        /// must not be null.
        /// </summary>
        public SlaveJobsProcessedLimitExceededException(int jobsProcessed, ISlaveInfo slave, Exception innerException)
            : base(string.Format("Slave {1} processed {0} jobs, past its limit", jobsProcessed, slave.SlaveId), slave, null, innerException)
        {
        }
    }
}
