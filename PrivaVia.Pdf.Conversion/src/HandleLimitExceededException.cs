/*
 * A health-check failure for a slave's handle count. The message names the slave id before the
 * count, and no task is attached.
 */
using System;
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Conversion
{
    public class HandleLimitExceededException : HealthCheckFailedException
    {
        public HandleLimitExceededException(int handleCount, ISlaveInfo slave, Exception innerException)
            : base(string.Format("Slave {1} holds {0} handles, past its limit", handleCount, slave.SlaveId), slave, null, innerException)
        {
        }
    }
}
