using log4net;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using System.Collections.Generic;
using static PrivaVia.Utility.FileLocalizer;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// Class for creating an IdentityReferencesEventLog instance and occupying the IdentityReferencesEventLog table
    /// </summary>
    public class IdentityReferencesEventLogHandler : EventLogBaseHandler
    {
        private readonly ILog Logger;

        private static LocalizeFormatDelegate _ = Default.Localize;

        private GenericHandler<IdentityReferencesEventLog> Handler;

        /// <summary>
        /// The handler receives this instance, presumably to share the event log base handling;
        /// that call is not shown.
        /// </summary>
        public IdentityReferencesEventLogHandler() : base()
        {
            Logger = LogManager.GetLogger(typeof(IdentityReferencesEventLogHandler));
            Handler = new GenericHandler<IdentityReferencesEventLog>(this);
        }

        /// <summary>
        /// Get all event logs for a specific identity reference
        /// </summary>
        /// <param name="identityReferenceId">Id for identity reference</param>
        /// <returns>Identity reference event logs</returns>
        public List<IdentityReferencesEventLog> GetEventLogs(int identityReferenceId)
        {
            // After RemoveIdentityReferenceIdsFromLog has run, entries for a removed reference are
            // no longer found by its id.
            return Handler.Read("IdentityReferenceId = @param1", identityReferenceId);
        }

        /// <summary>
        /// Create a new entry in the IdentityReferencesEventLog table
        /// </summary>
        /// <param name="eventLog">Event log to create</param>
        public void CreateLogEntry(IdentityReferencesEventLog eventLog)
        {
            Handler.Create(eventLog);
        }

        /// <summary>
        /// Set IdentityReferenceId to null for all logs that have the provided identity reference id
        /// </summary>
        /// <param name="identityReferenceId">Identity reference id</param>
        public void RemoveIdentityReferenceIdsFromLog(int identityReferenceId)
        {
            // Clears the link instead of deleting rows, so the log history stays while no longer
            // pointing at the removed id. There is one update per row, so the cost grows with the
            // number of entries.
            var logs = Handler.Read("IdentityReferenceId = @param1", identityReferenceId);
            foreach(var log in logs)
            {
                log.IdentityReferenceId = null;
                Handler.Update(log);
            }
        }
    }
}
