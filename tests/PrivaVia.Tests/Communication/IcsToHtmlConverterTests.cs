/*
 * Converts iCalendar text to an HTML summary that shows the organizer and attendee CN names and
 * the location, with the escaped comma unescaped. An attendee without a CN is left out, and a
 * calendar with no event gives string.Empty.
 */
using PrivaVia.Cabinet.Server.Server;
using Xunit;

namespace PrivaVia.Tests.Communication
{
    public class IcsToHtmlConverterTests
    {
        [Fact]
        public void A_meeting_invitation_is_summarised_with_its_organizer_place_and_participants()
        {
            var ics = "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nORGANIZER;CN=Anna Berg:mailto:anna@example.org\r\n" +
                      "ATTENDEE;CN=\"Bo Dahl\":mailto:bo@example.org\r\nATTENDEE:mailto:nocn@example.org\r\n" +
                      "LOCATION:Room 4\\, east\r\nDTSTART:20240305T090000Z\r\nDTEND:20240305T100000Z\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";

            var html = IcsToHtmlConverter.FromString(ics);

            Assert.Contains("Anna Berg", html);
            Assert.Contains("Room 4, east", html);
            Assert.Contains("Bo Dahl", html);
            Assert.DoesNotContain("nocn", html);
            Assert.Equal(string.Empty, IcsToHtmlConverter.FromString("BEGIN:VCALENDAR\r\nEND:VCALENDAR"));
        }
    }
}
