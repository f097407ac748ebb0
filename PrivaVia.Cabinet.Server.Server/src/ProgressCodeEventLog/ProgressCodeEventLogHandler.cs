/*
 * Appends progress-code change entries for a case and closes the previous entry by storing how
 * long that status lasted. The order of the update and the create matters.
 */
namespace PrivaVia.Cabinet.Server.Server.ProgressCodeEventLog
{
    using System;
    using System.Linq;
    using PrivaVia.Database;
    using PrivaVia.Database.Generic;

    class ProgressCodeEventLogHandler : EventLogBaseHandler
    {
        private readonly GenericHandler<ProgressCodeEventLogEntry> handler;

        public ProgressCodeEventLogHandler()
        {
            this.handler = new GenericHandler<ProgressCodeEventLogEntry>(this);
        }

        public void LogCaseProgressCodeChanged(ProgressCodeEventLogEntry logEntry)
        {
            // The read sorts by Id descending, so FirstOrDefault picks the most recent entry for
            // this case, or null on the first change.
            var lastCreatedEntry = this.handler.Read("F2CaseNodeId = @param1 ORDER BY Id DESC", logEntry.F2CaseNodeId).FirstOrDefault();
            if (lastCreatedEntry != null)
            {
                // Whole elapsed seconds since the previous change. For example, 10:00:00 to
                // 10:05:30.7 gives 330. This update must run before Create, or the new entry would
                // be the one read as latest.
                lastCreatedEntry.StatusDuration = (long)(DateTime.Now - lastCreatedEntry.EventTime).TotalSeconds;
                this.handler.Update(lastCreatedEntry);
            }

            this.handler.Create(logEntry);
        }
    }
}
