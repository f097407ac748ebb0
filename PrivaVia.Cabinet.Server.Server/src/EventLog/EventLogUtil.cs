/*
 * Turns event log entries for one element into an EventTimeResult holding when the event happened
 * and who performed it. CreatedLogResult requires exactly one entry, while LastUpdatedLogResult
 * picks the latest by EventTime. Both get the user text from GetUpdatedByString, which resolves
 * staff ids through UserHandler and localizes the "on behalf of" wording.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Product.F2.Common.EventLog;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.EventLog
{
    public class EventLogUtil
    {
        #region Private or protected dependencies
        #region Static or constants
        /// <summary>
        /// Localizer shortcut, called as _(format, args), so the user-visible "on behalf of" text
        /// is translated.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EventLogUtil));
        #endregion
        #endregion
        #region Static methods
        /// <summary>
        /// Returns null, after a debug log, unless exactly one entry is supplied. For example, two
        /// created entries for the same id give null rather than one of them being picked.
        /// </summary>
        public static EventTimeResult CreatedLogResult(IEnumerable<EventLogBase> logEntries, string elementType, int id)
        {
            if (logEntries.Count() == 0)
            {
                Logger.Debug($"Could not find the created event for {elementType} with id {id}");
                return null;
            }

            if (logEntries.Count() > 1)
            {
                Logger.Debug($"Found more than one created events for {elementType} with id {id}");
                return null;
            }

            var createdLog = logEntries.First();
            var eventTimeResult = new EventTimeResult();
            eventTimeResult.EventTime = createdLog.EventTime;
            eventTimeResult.ByUser = GetUpdatedByString(createdLog);

            return eventTimeResult;
        }

        /// <summary>
        /// Returns null for an empty sequence; otherwise the entry with the greatest EventTime
        /// wins. OrderBy is stable, so among entries sharing that time the one latest in input
        /// order is used.
        /// </summary>
        public static EventTimeResult LastUpdatedLogResult(IEnumerable<EventLogBase> logEntries, string elementType, int id)
        {
            if (logEntries.Count() == 0)
            {
                Logger.Debug($"Could not find the last updated event for {elementType} with id {id}");
                return null;
            }

            var eventlog = logEntries.OrderBy(l => l.EventTime).LastOrDefault();

            var eventTimeResult = new EventTimeResult();
            eventTimeResult.EventTime = eventlog.EventTime;
            eventTimeResult.ByUser = GetUpdatedByString(eventlog);

            return eventTimeResult;
        }

        #endregion
        /// <summary>
        /// If LogOnUserStaffId is set and resolves to a non-empty title, the result says the logon
        /// user acted on behalf of the Staffid user. Otherwise only the Staffid user's title is
        /// returned.
        /// </summary>
        private static string GetUpdatedByString(EventLogBase eventLog)
        {
            string realAuthor = UserHandler.GetDocTitleFromStaffId(eventLog.Staffid);
            string logonAuthor = eventLog.LogOnUserStaffId.HasValue ? UserHandler.GetDocTitleFromStaffId(eventLog.LogOnUserStaffId.Value) : null;
            
            return !string.IsNullOrEmpty(logonAuthor) ? _("{0} on behalf of {1}", logonAuthor, realAuthor) : realAuthor;
        }
    }

    public class EventTimeResult
    {
        public DateTime EventTime { get; set; }
        public string ByUser { get; set; }
    }
}
