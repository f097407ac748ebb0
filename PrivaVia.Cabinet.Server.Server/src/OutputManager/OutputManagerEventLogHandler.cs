/*
 * Creates, reads and deletes event log entries, always filtered by the owning dispatch item's id.
 * The read variants differ only in ordering and row limit: unordered, oldest first, or just the
 * newest entry.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.OutputManager
{
    public class OutputManagerEventLogHandler
    {
        protected GenericHandler<OutputManagerEventLogEntry> Handler { get; set; }

        public OutputManagerEventLogHandler()
        {
            Handler = new GenericHandler<OutputManagerEventLogEntry>();
        }

        public long Create(OutputManagerEventLogEntry entry)
        {
            return (long)Handler.Create(entry);
        }

        public void Create(List<OutputManagerEventLogEntry> entries)
        {
            // Rows are inserted one at a time and their new ids are discarded. An empty list
            // inserts nothing.
            foreach (var entry in entries)
                Handler.Create(entry);
        }

        public OutputManagerEventLogEntry Get(long id, bool useLock = false)
        {
            return Handler.Get(id, useLock);
        }

        public List<OutputManagerEventLogEntry> Read(long dispatchItemId)
        {
            // No ordering is requested, so the order of the returned entries is not defined by
            // this query.
            return Handler.Read("DispatchItemId = @param1", dispatchItemId);
        }

        public List<OutputManagerEventLogEntry> ReadFromDispatchItemId(long dispatchItemId)
        {
            // Id breaks ties between entries with the same Date, giving a stable oldest-first
            // order.
            return Handler.Read("DispatchItemId = @param1", new { param1 = dispatchItemId }, -1, "Date, Id");
        }

        public OutputManagerEventLogEntry ReadLatest(long dispatchItemId)
        {
            // Sorting descending and taking one row returns the newest entry. Among entries with
            // equal Date, the higher auto-increment Id wins. FirstOrDefault yields null when the
            // item has no entries.
            var entries = Handler.Read("DispatchItemId = @param1", new { param1 = dispatchItemId }, 1, "Date DESC, Id DESC");
            return entries.FirstOrDefault();
        }

        public void DeleteExternalEvents(long dispatchItemId)
        {
            // Only rows with External = 1 are removed. The brackets quote the column name in the
            // SQL text.
            Handler.Delete("DispatchItemId = @param1 AND [External] = 1", dispatchItemId);
        }
    }
}
