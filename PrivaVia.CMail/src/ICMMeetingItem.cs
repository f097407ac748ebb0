/*
 * Contract shared by meeting mail items: timestamps, iCalendar UID, response type, schedule and
 * time zone, attendee lists, organizer, sequence number, location, recurrence and ProcessMeeting.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.CMail
{
    public interface ICMMeetingItem : ICMMail
    {
        DateTime DateTimeStamp { get; }
        string ICalUid { get; }
        CMeetingResponseType ResponseType { get; }
        DateTime DateTimeCreated { get; }
        DateTime DateTimeModified { get; }
        /// <summary>
        /// Start, End and IsRecurring are nullable, so callers must handle a missing value.
        /// </summary>
        DateTime? Start { get; }
        DateTime? End { get; }
        string TimeZone { get; }
        List<CAttendee> RequiredAttendees { get; }
        List<CAttendee> OptionalAttendees { get; }
        ICMAddress Organizer { get; }
        int SequenceNumber { get; }
        string Location { get; }
        bool? IsRecurring { get; }
        CRecurrence Recurrence { get; }

        TimeZoneInfo StartTimeZone { get; }

        void ProcessMeeting();
    }
}
