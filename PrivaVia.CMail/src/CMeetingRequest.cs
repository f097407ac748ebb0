/*
 * Builds an iCalendar meeting request (METHOD:REQUEST) for a meeting item and returns it as UTF-8
 * bytes. It follows the same VCALENDAR, optional VTIMEZONE and VEVENT layout as the cancellation
 * builder and uses the same CMMetingItem helpers for folding, dates and offsets. It adds an
 * Outlook extension flag and a CREATED line, writes no STATUS, and places DTSTAMP after the
 * recurrence lines. A static logger records the start of each build.
 */
using PrivaVia.HtmlAgilityPack;
using PrivaVia.Log;
using PrivaVia.Utility;
using System;
using System.Linq;
using System.Text;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Extension methods for ICMeetingRequest
    /// </summary>
    public static class CMeetingRequest
    {
        /// <summary>
        /// One logger is shared by every call of this class.
        /// </summary>
        public static readonly ILog logger = LogManager.GetLogger(typeof(CMeetingRequest));

        /// <summary>
        /// Return a byte array in iCal format.
        /// </summary>
        public static byte[] GetICalFileAsArray(this ICMMeetingRequest meetingItem)
        {
            logger.Debug("Start writing ics meeting request");
            HTML2TextConverter converter = new HTML2TextConverter();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("BEGIN:VCALENDAR");
            sb.AppendLine("PRODID:-/PrivaVia//F2 4.3");
            sb.AppendLine("VERSION:2.0");
            sb.AppendLine("CALSCALE:GREGORIAN");
            sb.AppendLine("METHOD:REQUEST");
            // This X- property is an Outlook extension set to TRUE; clients that do not know an X-
            // property may ignore it.
            sb.AppendLine("X-MS-OLK-FORCEINSPECTOROPEN:TRUE");

            /* the driver seems not to be able to detect/handle timezoneinfo,
             * will need to add the TimeZone explicitly.
             */
            if (meetingItem.StartTimeZone.Id != "UTC")
            {
                /* fix for UTC/Zulu */
                sb.AppendLine("BEGIN:VTIMEZONE");
                sb.AppendLine(CMMetingItem.FoldICalLine("TZID:" + meetingItem.StartTimeZone.Id));
                sb.AppendLine(CMMetingItem.FoldICalLine("X-LIC-LOCATION:" + meetingItem.StartTimeZone.Id));
                sb.AppendLine("BEGIN:DAYLIGHT");
                // Offsets come from BaseUtcOffset alone, so a base of -5 hours gives DAYLIGHT FROM
                // -0500 TO -0400.
                sb.AppendLine("TZOFFSETFROM:" + CMMetingItem.FormatUtcOffset(meetingItem.StartTimeZone.BaseUtcOffset));
                sb.AppendLine("TZOFFSETTO:" + CMMetingItem.FormatUtcOffset(meetingItem.StartTimeZone.BaseUtcOffset + TimeSpan.FromHours(1)));
                sb.AppendLine("TZNAME:CEST");
                sb.AppendLine("DTSTART:19700329T020000");
                sb.AppendLine("RRULE:FREQ=YEARLY;BYMONTH=3;BYDAY=-1SU");
                sb.AppendLine("END:DAYLIGHT");
                sb.AppendLine("BEGIN:STANDARD");
                // STANDARD swaps the two DAYLIGHT offsets.
                sb.AppendLine("TZOFFSETFROM:" + CMMetingItem.FormatUtcOffset(meetingItem.StartTimeZone.BaseUtcOffset + TimeSpan.FromHours(1)));
                sb.AppendLine("TZOFFSETTO:" + CMMetingItem.FormatUtcOffset(meetingItem.StartTimeZone.BaseUtcOffset));
                sb.AppendLine("TZNAME:CET");
                sb.AppendLine("DTSTART:19701025T030000");
                sb.AppendLine("RRULE:FREQ=YEARLY;BYMONTH=10;BYDAY=-1SU");
                sb.AppendLine("END:STANDARD");
                sb.AppendLine("END:VTIMEZONE");
            }

            sb.AppendLine("BEGIN:VEVENT");
            // Tests Id, the same as the time zone block, so the time zone block and the DTSTART
            // form agree.
            if (meetingItem.StartTimeZone.Id != "UTC")
            {
                // Start and End must have values, since Value on an empty nullable throws.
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


            /* Recurrence lines will now always be in local time and must always be given
                if a meeting is recurring.
            */
            if (meetingItem.IsRecurring.Value && meetingItem.Recurrence != null)
                sb.AppendLine(CMMetingItem.FoldICalLine("RRULE:" + meetingItem.Recurrence.GetICalenderText()));
            else if (meetingItem.IsRecurring.Value)
            {
                // Used when the item recurs but has no Recurrence object; the stored recurrence-id
                // text is written unfolded.
                sb.Append(meetingItem.ICalRecurrenceId);
            }

            // The stamp is converted to UTC and marked with Z after GetDateAsString's
            // yyyyMMddTHHmmss text.
            sb.AppendLine(CMMetingItem.FoldICalLine(string.Format("DTSTAMP:{0}Z", CMMetingItem.GetDateAsString(meetingItem.DateTimeStamp.ToUniversalTime()))));
            sb.AppendLine(CMMetingItem.FoldICalLine(string.Format("ORGANIZER;CN=\"{0}\":mailto:{1}", meetingItem.Organizer.Name, meetingItem.Organizer.SMTPAddress)));
            sb.AppendLine(CMMetingItem.FoldICalLine("UID:" + meetingItem.ICalUid));

            string description;
            // Each attendee's ICalText is appended unfolded, with required attendees written
            // before optional ones.
            foreach (var recipient in meetingItem.RequiredAttendees)
            {
                sb.AppendLine(recipient.ICalText);
            }
            foreach (var recipient in meetingItem.OptionalAttendees)
            {
                sb.AppendLine(recipient.ICalText);
            }
            // This must run before DESCRIPTION, because for a forwarded eml GetHtmlBodyText
            // reloads PlainTextBody. Newlines become spaces so the HTML stays one logical line.
            description = CMailMail.GetHtmlBodyText(meetingItem).Replace("\n", " ").Replace("\r", "");
            // CREATED, LAST-MODIFIED and DTSTAMP all go through ToUniversalTime, which treats a
            // DateTime of Kind Unspecified as local time.
            sb.AppendLine(CMMetingItem.FoldICalLine(string.Format("CREATED:{0}Z", CMMetingItem.GetDateAsString(meetingItem.DateTimeCreated.ToUniversalTime()))));
            // EscapeLineBreaks turns CRLF, LF and a lone CR each into a literal backslash-n and
            // treats a null body as empty.
            sb.AppendLine(CMMetingItem.FoldICalLine("DESCRIPTION:" + CMMetingItem.EscapeLineBreaks(meetingItem.PlainTextBody)));
            sb.AppendLine(CMMetingItem.FoldICalLine("X-ALT-DESC;FMTTYPE=text/html:" + description));
            sb.AppendLine(CMMetingItem.FoldICalLine(string.Format("LAST-MODIFIED:{0}Z", CMMetingItem.GetDateAsString(meetingItem.DateTimeModified.ToUniversalTime()))));
            sb.AppendLine(CMMetingItem.FoldICalLine("LOCATION:" + meetingItem.Location));
            sb.AppendLine(CMMetingItem.FoldICalLine("SEQUENCE:" + meetingItem.SequenceNumber.ToString()));
            sb.AppendLine(CMMetingItem.FoldICalLine("SUMMARY:" + meetingItem.Subject));
            sb.AppendLine("TRANSP:OPAQUE");
            sb.AppendLine("END:VEVENT");


            sb.AppendLine("END:VCALENDAR");
            // Encoding.UTF8.GetBytes adds no byte order mark to the result.
            return Encoding.UTF8.GetBytes(sb.ToString());
        }
    } // class
} // namespace
