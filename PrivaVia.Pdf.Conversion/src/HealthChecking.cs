/*
 * Checks one slave process against configured limits and throws a limit-specific exception,
 * carrying the measured value and the slave, at the first limit exceeded. Otherwise it logs the
 * measurements at debug level.
 */
using System; 
using PrivaVia.Log; 
using PrivaVia.Pdf.Conversion;
using PrivaVia.Pdf.Common.Multiprocessing;
using PrivaVia.Pdf.Common.Configuration;

namespace PrivaVia.Pdf.Conversion
{
    internal static class HealthChecking
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(HealthChecking));
        /// <summary>
        /// Shared by all slaves, so a high-handle warning for one slave suppresses warnings for
        /// every slave until LogInterval has passed.
        /// </summary>
        private static DateTime _nextLogTime;

        public static void CheckHealth(SlaveInfo slave)
        {
            // A limit of zero or less disables this check; the running-time check below works the
            // same way with TimeSpan.Zero.
            if (PdfConfiguration.MaxSlaveJobsProcessedCount > 0 && slave.JobsProcessedCount > PdfConfiguration.MaxSlaveJobsProcessedCount) 
            {
                throw new SlaveJobsProcessedLimitExceededException((slave.JobsProcessedCount), slave, null);
            }

            var runningTime = slave.TotalRunningTime;

            if (PdfConfiguration.MaxSlaveRunningTime > TimeSpan.Zero && runningTime > PdfConfiguration.MaxSlaveRunningTime)
            {
                throw new RunningTimeLimitExceededException(runningTime, slave, null);
            }

            // Refreshing first makes HandleCount and WorkingSet64 reflect the process now rather
            // than values cached from an earlier read.
            slave.SlaveProcess.Refresh();
            var handleCount = slave.SlaveProcess.HandleCount;
            if (handleCount > PdfConfiguration.HandleCriticalLimit)
            {
                throw new HandleLimitExceededException(handleCount, slave, null);
            }
            else if (handleCount >= PdfConfiguration.HandleWarningLimit && DateTime.UtcNow >= _nextLogTime)
            {
                logger.WarnFormat("Handle count is high for slave {0} (pid {1}): {2}", slave.SlaveId, slave.TryGetPid(), handleCount);
                _nextLogTime = DateTime.UtcNow.Add(PdfConfiguration.LogInterval);
            }

            long workingSet = slave.SlaveProcess.WorkingSet64;

            // Shifting right by 20 divides bytes by 1,048,576, truncating to whole megabytes:
            // 1,610,612,736 bytes gives 1536.
            if ((workingSet >> 20) > PdfConfiguration.ConsumedMemoryMBLimit)
            {
                throw new ConsumedMemoryLimitExceededException(workingSet, slave, null);
            }

            logger.DebugFormat("Health checking of slave {0} succeeded (pid: {1}, handles: {2}, working set: {3})", slave.SlaveId, slave.TryGetPid(), handleCount, workingSet);
        }
    }
}
