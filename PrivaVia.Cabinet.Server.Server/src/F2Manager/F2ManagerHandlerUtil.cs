/*
 * Static helpers for the F2 Manager sync. They build SQL that fills a temp table with the meetings
 * of active cases visible on a sync day. They also encode id lists as #-delimited strings and
 * shift a modified-since time back by a configured margin. Every date in the SQL uses one
 * invariant-culture format without fractional seconds. LastMomentOf gives day ends without
 * overflowing at DateTime.MaxValue.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Database;
using System.Linq;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Product.F2.Common;

using PrivaVia.Utility;
using System.Globalization;

namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    public class F2ManagerHandlerUtil
    {
        private const string format = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// The script drops and recreates #ActiveMeetingsInsideTimeWindows. It inserts the meeting
        /// ids of cases whose visible window overlaps the whole sync day, that is, a start no later
        /// than the day's end and an end no earlier than its start. The optional date filters are
        /// appended after the WHERE conditions.
        /// </summary>
        public static string GetCreateTempTableActiveMeetingsInsideTimeWindowSQL(DateTime synchTime, DateTime? fromDate, DateTime? toDate, MeetingType? meetingType)
        {
            string synchDayMinString, synchDayMaxString;
            AssignMinMax(synchTime, out synchDayMinString, out synchDayMaxString);
            var meetingTypeClause = "";
            if (meetingType.HasValue)
                meetingTypeClause = $" and Meeting.MeetingType={(int)meetingType.Value} ";
            string sql =
                DBHandler.DropTempTableIfExistsSQL("#ActiveMeetingsInsideTimeWindows") +
                $@" 
      create table #ActiveMeetingsInsideTimeWindows (id bigint primary key)
      insert into #ActiveMeetingsInsideTimeWindows
      select 
      F2ManagerCase.MeetingId
      from F2ManagerCase 
      join Meeting on Meeting.Id = F2ManagerCase.MeetingId
      where Active=1 {meetingTypeClause} and Deleted=0 and F2ManagerCase.VisibleStartDate <= '{synchDayMaxString}' and F2ManagerCase.VisibleEndDate >= '{synchDayMinString}'";

            string fromDateClause = "";
            if (fromDate.HasValue)
                fromDateClause = $" and MeetingTime >= '{fromDate.Value.ToString(format, CultureInfo.InvariantCulture)}'";

            string untilDateClause = "";
            if (toDate.HasValue)
            {
                // The bound runs to the last tick of the day counted from toDate itself. Midnight
                // becomes 23:59:59.9999999, written as 23:59:59 because the format drops
                // fractions.
                untilDateClause = $" and MeetingEndTime <= '{LastMomentOf(toDate.Value).ToString(format, CultureInfo.InvariantCulture)}'";
            }

            string completeSql = sql + fromDateClause + untilDateClause;
            return completeSql;

        }

        private static void AssignMinMax(DateTime synchTime, out string synchDayMinString, out string synchDayMaxString)
        {
            DateTime synchDayMin = synchTime.Date;
            DateTime synchDayMax = LastMomentOf(synchTime.Date);
            synchDayMinString = synchDayMin.ToString(format, CultureInfo.InvariantCulture);
            synchDayMaxString = synchDayMax.ToString(format, CultureInfo.InvariantCulture);
        }

        public static string Hashize<T>(List<T> list)
        {
            if (list == null || list.Count == 0)
                return null;

            // Ids 3 and 7 give "#3#7#"; the outer marks put every id, the first and last included,
            // between two #.
            return "#" + string.Join("#", list) + "#";
        }

        public static DateTime AdjustModifiedSinceDateTime(DateTime dt)
        {
            int durationGreaterThanMostTransactions = (int)F2ManagerAppSettings.DurationGreaterThanMostTransactions;
            DateTime adjustedDropChangesSince = DateTime.MinValue;
            // The guard keeps the subtraction from going below DateTime.MinValue, where
            // AddMilliseconds would throw. With a setting of 5000, 10:00:00 moves back to
            // 09:59:55.
            if (dt > DateTime.MinValue.AddSeconds(durationGreaterThanMostTransactions))
                adjustedDropChangesSince = dt.AddMilliseconds(-durationGreaterThanMostTransactions);
            return adjustedDropChangesSince;
        }

        private static DateTime LastMomentOf(DateTime t)
        {
            DateTime result;
            // On the last day AddDays(1) would pass DateTime.MaxValue and throw, so MaxValue
            // itself is returned.
            if (t >= DateTime.MaxValue.Date)
                result = DateTime.MaxValue;
            else
                result = t.AddDays(1).AddTicks(-1);
            return result;
        }
    }
}
