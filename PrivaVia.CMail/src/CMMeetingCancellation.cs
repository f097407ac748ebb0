/*
 * Builds an iCalendar cancellation (METHOD:CANCEL) for a meeting item and returns it as UTF-8
 * bytes. One StringBuilder collects a VCALENDAR that holds an optional VTIMEZONE and one VEVENT.
 * Most property lines pass through CMMetingItem.FoldICalLine, dates through GetDateAsString and
 * offsets through FormatUtcOffset. The HTML alternative description comes from
 * CMailMail.GetHtmlBodyText, which can rewrite the item's body fields before DESCRIPTION reads
 * PlainTextBody.
 */
using PrivaVia.CMail;
using System;
using System.Text;
using PrivaVia.Utility;

namespace PrivaVia.CMail
{
    public static class CMMeetingCancellation
    {
        /// <summary>
        /// Return a byte array in iCal format.
        /// </summary>
        public static byte[] GetICalFileAsArray(this ICMMeetingCancellation meetingItem)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("BEGIN:VCALENDAR");
            sb.AppendLine("PRODID:-/PrivaVia//F2 4.3");
            sb.AppendLine("VERSION:2.0");
            sb.AppendLine("CALSCALE:GREGORIAN");
            sb.AppendLine("METHOD:CANCEL");

            /* the driver seems not to be able to detect/handle timezoneinfo,
             * will need to add the TimeZone explicitly.
             */
            if (meetingItem.StartTimeZone.Id != "UTC")
            {
                /* fix for UTC/Zulu */
                sb.AppendLine("BEGIN:VTIMEZONE");
                // FoldICalLine breaks any value longer than 75 characters with CRLF plus a tab, so
                // a 160-character TZID line becomes pieces of 75, 75 and 10 characters.
                sb.AppendLine(CMMetingItem.FoldICalLine("TZID:" + meetingItem.StartTimeZone.Id));
                sb.AppendLine(CMMetingItem.FoldICalLine("X-LIC-LOCATION:" + meetingItem.StartTimeZone.Id));
                // The DAYLIGHT and STANDARD sub-blocks use fixed names, start dates and
                // last-Sunday rules; only their offsets are derived from the zone's BaseUtcOffset.
                sb.AppendLine("BEGIN:DAYLIGHT");
                // Offsets are written as sign, two-digit hours and two-digit minutes; an offset of 1 gives
                // "+0100", summer time "+0200".
                sb.AppendLine("TZOFFSETFROM:" + CMMetingItem.FormatUtcOffset(meetingItem.StartTimeZone.BaseUtcOffset));
                sb.AppendLine("TZOFFSETTO:" + CMMetingItem.FormatUtcOffset(meetingItem.StartTimeZone.BaseUtcOffset + TimeSpan.FromHours(1)));
                sb.AppendLine("TZNAME:CEST");
                sb.AppendLine("DTSTART:19700329T020000");
                sb.AppendLine("RRULE:FREQ=YEARLY;BYMONTH=3;BYDAY=-1SU");
                sb.AppendLine("END:DAYLIGHT");
                sb.AppendLine("BEGIN:STANDARD");
                // STANDARD mirrors DAYLIGHT with the two offsets swapped, so a base offset of one
                // hour gives FROM +0200 and TO +0100.
                sb.AppendLine("TZOFFSETFROM:" + CMMetingItem.FormatUtcOffset(meetingItem.StartTimeZone.BaseUtcOffset + TimeSpan.FromHours(1)));
                sb.AppendLine("TZOFFSETTO:" + CMMetingItem.FormatUtcOffset(meetingItem.StartTimeZone.BaseUtcOffset));
                sb.AppendLine("TZNAME:CET");
                sb.AppendLine("DTSTART:19701025T030000");
                sb.AppendLine("RRULE:FREQ=YEARLY;BYMONTH=10;BYDAY=-1SU");
                sb.AppendLine("END:STANDARD");
                sb.AppendLine("END:VTIMEZONE");
            }

            sb.AppendLine("BEGIN:VEVENT");
            // The same Id test as the VTIMEZONE block picks the form, so a TZID reference is
            // written only when the matching zone definition was emitted. Start and End must have
            // values, since Value on an empty nullable throws.
            if (meetingItem.StartTimeZone.Id != "UTC")
            {
                sb.AppendLine(CMMetingItem.FoldICalLine(string.Format("DTSTART;TZID=\"{0}\":{1}",
                    meetingItem.StartTimeZone.Id, CMMetingItem.GetDateAsString(meetingItem.Start.Value))));
                sb.AppendLine(CMMetingItem.FoldICalLine(string.Format("DTEND;TZID=\"{0}\":{1}",
                    meetingItem.StartTimeZone.Id, CMMetingItem.GetDateAsString(meetingItem.End.Value))));
            }
            else
            {
                // UTC zones get bare date-times with no TZID parameter.
                sb.AppendLine(CMMetingItem.FoldICalLine(string.Format("DTSTART:{0}", CMMetingItem.GetDateAsString(meetingItem.Start.Value))));
                sb.AppendLine(CMMetingItem.FoldICalLine(string.Format("DTEND:{0}", CMMetingItem.GetDateAsString(meetingItem.End.Value))));
            }
            // GetDateAsString takes the "s" format and strips dashes and colons, giving
            // yyyyMMddTHHmmss; the stamp is converted to UTC first and a Z is appended.
            sb.AppendLine(CMMetingItem.FoldICalLine(string.Format("DTSTAMP:{0}Z", CMMetingItem.GetDateAsString(meetingItem.DateTimeStamp.ToUniversalTime()))));
            sb.AppendLine(CMMetingItem.FoldICalLine(string.Format("LAST-MODIFIED:{0}Z", CMMetingItem.GetDateAsString(meetingItem.DateTimeModified.ToUniversalTime()))));

            /* Recurrence lines will now always be in local time and must always be given
                if a meeting is recurring.
            */
            if (meetingItem.IsRecurring.Value && meetingItem.Recurrence != null)
                sb.AppendLine(CMMetingItem.FoldICalLine("RRULE:" + meetingItem.Recurrence.GetICalenderText()));
            else if (meetingItem.IsRecurring.Value)
            {
                // Reached when the item recurs but has no Recurrence object; the stored
                // recurrence-id text is written unfolded as its own line. IsRecurring must have a
                // value here, as in the test above.
                sb.AppendLine(meetingItem.ICalRecurrenceId);
            }

            // The organizer name is quoted in CN, so a name containing a comma or semicolon stays
            // one parameter value.
            sb.AppendLine(CMMetingItem.FoldICalLine(string.Format("ORGANIZER;CN=\"{0}\":mailto:{1}", meetingItem.Organizer.Name, meetingItem.Organizer.SMTPAddress)));
            sb.AppendLine(CMMetingItem.FoldICalLine("UID:" + meetingItem.ICalUid));

            string description;
            // Each attendee's ICalText is appended as is, without folding, with required attendees
            // written before optional ones.
            foreach (var recipient in meetingItem.RequiredAttendees)
            {
                sb.AppendLine(recipient.ICalText);
            }
            foreach (var recipient in meetingItem.OptionalAttendees)
            {
                sb.AppendLine(recipient.ICalText);
            }
            // Newlines become spaces and carriage returns are dropped, so the HTML stays one
            // logical line for X-ALT-DESC. This call must come before the DESCRIPTION line,
            // because for a forwarded eml it reloads the item's body fields.
            description = CMailMail.GetHtmlBodyText(meetingItem).Replace("\n", " ").Replace("\r", "");
            sb.AppendLine(CMMetingItem.FoldICalLine("LOCATION:" + meetingItem.Location));
            sb.AppendLine(CMMetingItem.FoldICalLine("SEQUENCE:" + meetingItem.SequenceNumber.ToString()));
            // Line breaks in the plain body are written as escaped \n sequences.
            sb.AppendLine(CMMetingItem.FoldICalLine("DESCRIPTION:" + CMMetingItem.EscapeLineBreaks(meetingItem.PlainTextBody)));
            sb.AppendLine(CMMetingItem.FoldICalLine("X-ALT-DESC;FMTTYPE=text/html:" + description));
            sb.AppendLine(CMMetingItem.FoldICalLine("Status:CANCELLED"));
            sb.AppendLine(CMMetingItem.FoldICalLine("SUMMARY:" + meetingItem.Subject));
            sb.AppendLine("TRANSP:OPAQUE");
            sb.AppendLine("END:VEVENT");


            sb.AppendLine("END:VCALENDAR");
            // Encoding.UTF8.GetBytes adds no byte order mark to the result.
            return Encoding.UTF8.GetBytes(sb.ToString());
        }
    }
}
