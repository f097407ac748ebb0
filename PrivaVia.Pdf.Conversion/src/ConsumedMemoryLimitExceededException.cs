/*
 * A health-check failure for a slave's memory use. The message names the slave id before the byte
 * count, and no task is attached.
 */
using System;
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Conversion
{
    public class ConsumedMemoryLimitExceededException : HealthCheckFailedException
    {
        public ConsumedMemoryLimitExceededException(long workingSet, ISlaveInfo slave, Exception innerException)
            : base(string.Format("Slave {1} uses {0} bytes of memory, past its limit", workingSet, slave.SlaveId), slave, null, innerException)
        {
        }
    }
}
