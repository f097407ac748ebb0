/*
 * Checks the iCalendar text written for meeting requests, responses and cancellations, for
 * attendees and for recurrence patterns. The meeting interfaces are proxies built by Castle
 * DynamicProxy with no target, whose getters answer from a dictionary keyed by property name.
 * Calendar builds one fixed meeting this way and runs the chosen kind's GetICalFileAsArray over
 * it. The theories check the time-zone block for a zone west of UTC, the absence of TZID for UTC,
 * and the escaping of a multi-line description. The facts check the attendee line and the rule
 * text of three patterns.
 */
using System.Text;
using Castle.DynamicProxy;
using PrivaVia.CMail;
using Xunit;

namespace PrivaVia.Tests.Mail
{
    /// <summary>
    /// The iCalendar text that the meeting writers and recurrence patterns hand to a mail.
    /// </summary>
    public class MeetingCalendarTests
    {
        /// <summary>A meeting as a mail store hands it on: each member read answers the value of its name.</summary>
        sealed class Members : IInterceptor
        {
            /// <summary>
            /// Keyed by property name without the get_ prefix.
            /// </summary>
            readonly Dictionary<string, object> values;
            public Members(Dictionary<string, object> values) { this.values = values; }
            /// <summary>
            /// Cuts the first four characters off the called method's name and returns that
            /// dictionary entry; a name with no entry throws KeyNotFoundException.
            /// </summary>
            public void Intercept(IInvocation invocation) => invocation.ReturnValue = values[invocation.Method.Name.Substring("get_".Length)];
        }

        /// <summary>
        /// Makes a new ProxyGenerator on each call; the proxy implements T and routes every call to
        /// a Members interceptor over the given values.
        /// </summary>
        static T Proxy<T>(Dictionary<string, object> values) where T : class => new ProxyGenerator().CreateInterfaceProxyWithoutTarget<T>(new Members(values));

        static string[] Calendar(string kind, TimeZoneInfo zone)
        {
            // A fixed local time of 9:00 on 5 March 2024, used for start, end (one hour later) and
            // every timestamp.
            var at = new DateTime(2024, 3, 5, 9, 0, 0);
            var values = new Dictionary<string, object>
            {
                ["StartTimeZone"] = zone, ["Start"] = at, ["End"] = at.AddHours(1), ["IsRecurring"] = false,
                ["DateTimeStamp"] = at, ["DateTimeCreated"] = at, ["DateTimeModified"] = at, ["ICalUid"] = "m1@example.org",
                ["Organizer"] = Proxy<ICMAddress>(new Dictionary<string, object> { ["Name"] = "Anne Ager", ["SMTPAddress"] = "anne@example.org" }),
                ["RequiredAttendees"] = new List<CAttendee>(), ["OptionalAttendees"] = new List<CAttendee>(),
                ["IsHtml"] = false, ["MailTypeId"] = "IPM.Schedule.Meeting", ["PlainTextBody"] = "Dagsorden:\r\nBudget",
                ["Location"] = "Lokale 4", ["SequenceNumber"] = 0, ["Subject"] = "Budgetmøde",
            };
            // Any kind other than request or response is written as a cancellation.
            byte[] ics = kind == "request" ? Proxy<ICMMeetingRequest>(values).GetICalFileAsArray()
                : kind == "response" ? Proxy<ICMMeetingResponse>(values).GetICalFileAsArray()
                : Proxy<ICMMeetingCancellation>(values).GetICalFileAsArray();
            // Split on CRLF or bare LF so each iCalendar line becomes one array entry for
            // exact-match lookups.
            return Encoding.UTF8.GetString(ics).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        }

        [Theory]
        [InlineData("request")]
        [InlineData("response")]
        [InlineData("cancellation")]
        public void A_zone_west_of_utc_is_written_with_daylight_and_standard_parts_and_signed_offsets(string kind)
        {
            // A custom zone with a base offset of minus five hours, created with null for its
            // adjustment rules.
            var zone = TimeZoneInfo.CreateCustomTimeZone("Eastern Standard Time", TimeSpan.FromHours(-5), "(UTC-05:00) Eastern Time", "Eastern Standard Time", "Eastern Daylight Time", null);

            var lines = Calendar(kind, zone);

            // Both markers must be found, and neither may be the first line.
            int daylight = Array.IndexOf(lines, "BEGIN:DAYLIGHT"), standard = Array.IndexOf(lines, "BEGIN:STANDARD");
            Assert.True(daylight > 0 && standard > 0);
            // Daylight goes from -0500 to -0400 and standard goes back again, each offset written
            // with its sign and four digits.
            Assert.Equal(new[] { "TZOFFSETFROM:-0500", "TZOFFSETTO:-0400" }, lines.Skip(daylight + 1).Take(2));
            Assert.Equal(new[] { "TZOFFSETFROM:-0400", "TZOFFSETTO:-0500" }, lines.Skip(standard + 1).Take(2));
            Assert.Contains("END:DAYLIGHT", lines);
            Assert.Contains("END:STANDARD", lines);
        }

        [Theory]
        [InlineData("request")]
        [InlineData("response")]
        [InlineData("cancellation")]
        public void A_meeting_in_utc_has_no_time_zone_and_floating_times(string kind)
        {
            // A custom zone with zero offset, named UTC.
            var utc = TimeZoneInfo.CreateCustomTimeZone("UTC", TimeSpan.Zero, "(UTC) Coordinated Universal Time", "Coordinated Universal Time");

            var lines = Calendar(kind, utc);

            Assert.DoesNotContain(lines, line => line.Contains("TZID"));
            // The start is written with no zone parameter and no trailing Z: 20240305T090000 from
            // the fixed 9:00.
            Assert.Contains("DTSTART:20240305T090000", lines);
        }

        [Theory]
        [InlineData("request")]
        [InlineData("response")]
        [InlineData("cancellation")]
        public void A_plain_body_of_several_lines_is_one_escaped_description(string kind)
        {
            var lines = Calendar(kind, TimeZoneInfo.Utc);

            // The body Dagsorden:\r\nBudget must come out as one DESCRIPTION line, with the line
            // break written as the two characters \n.
            Assert.Contains("DESCRIPTION:Dagsorden:\\nBudget", lines);
        }

        [Fact]
        public void An_optional_attendee_is_marked_optional_before_the_address()
        {
            var attendee = new CAttendee("Bo Berg", "bo@example.org", null, null, true);

            // ICalText may fold long lines as CRLF followed by a tab; removing those leaves the
            // one logical line that is compared.
            Assert.Equal("ATTENDEE;CUTYPE=INDIVIDUAL;ROLE=OPT-PARTICIPANT;CN=\"Bo Berg\";RSVP=TRUE:mailto:bo@example.org", attendee.ICalText.Replace("\r\n\t", ""));
        }

        [Fact]
        public void A_relative_monthly_recurrence_on_the_last_weekday_is_written_as_day_codes_and_position_minus_one()
        {
            // Starts 31 January 2024 and repeats every month on the last weekday: Weekday expands
            // to MO through FR, and Last becomes BYSETPOS=-1.
            var pattern = new CRelativeMonthlyPattern(new DateTime(2024, 1, 31), 1, CRecurrence.DaysOfTheWeek.Weekday, CRecurrence.DaysOfTheWeekIndex.Last, null, null);

            Assert.Equal("FREQ=MONTHLY;INTERVAL=1;BYDAY=MO,TU,WE,TH,FR;BYSETPOS=-1;", pattern.GetICalenderText());
        }

        [Fact]
        public void A_relative_yearly_recurrence_on_the_last_weekend_day_is_written_as_day_codes_and_position_minus_one()
        {
            var pattern = new CRelativeYearlyPattern(new DateTime(2024, 3, 31), CRecurrence.Month.March, CRecurrence.DaysOfTheWeek.WeekendDay, CRecurrence.DaysOfTheWeekIndex.Last, null, null);

            // WeekendDay expands to SU,SA in that order and March to BYMONTH=3; no INTERVAL is
            // written for this yearly pattern.
            Assert.Equal("FREQ=YEARLY;BYDAY=SU,SA;BYMONTH=3;BYSETPOS=-1;", pattern.GetICalenderText());
        }

        [Fact]
        public void A_weekly_recurrence_on_weekdays_from_sunday_is_written_as_day_codes()
        {
            var pattern = new CWeeklyPattern(new DateTime(2024, 3, 4), 1, new CDayOfTheWeekCollection { CRecurrence.DaysOfTheWeek.Weekday }, DayOfWeek.Sunday, null, null);

            // The Sunday week start is written as WKST=SU, ahead of BYDAY.
            Assert.Equal("FREQ=WEEKLY;INTERVAL=1;WKST=SU;BYDAY=MO,TU,WE,TH,FR;", pattern.GetICalenderText());
        }
    }
}
