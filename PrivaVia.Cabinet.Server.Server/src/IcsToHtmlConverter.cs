/*
 * Turns iCalendar text into an HTML fragment: a table of localized labels and values for
 * organizer, location, participants, start and end, followed by a rule and, on request, the event
 * description. FromFile reads the .ics file and writes the HTML, using Encoding.Default for any
 * encoding not given. Empty input, unparseable input, or input without an event gives an empty
 * string.
 */
using log4net;
using PrivaVia.StringUtility;
using PrivaVia.EncodingTools;
using System.IO;
using System.Linq;
using Limilabs.Mail.Appointments;
using System.Text;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    public static class IcsToHtmlConverter
    {
        /// <summary>
        /// Localizes the label keys passed to it, such as "Organizer#icsFile".
        /// </summary>
        private static LocalizeFormatDelegate @_ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        /// <summary>
        /// Styles are written inline on each cell. The label style adds bold text and 5px of right
        /// padding.
        /// </summary>
        private static readonly string TdStyle = @"style=""FONT-FAMILY: Arial; FONT-SIZE: 10pt; VERTICAL-ALIGN: top; border: none; padding: 0px""";
        private static readonly string TdLabelStyle = @"style=""FONT-FAMILY: Arial; FONT-SIZE: 10pt; VERTICAL-ALIGN: top; FONT-WEIGHT: bold; border: none; padding: 0px 5px 0px 0px;""";

        /// <summary>
        /// Konvertera ical-fil till html
        /// </summary>
        /// <param name="icsFile"></param>
        public static void FromFile(string icsFile, string outputfile, Encoding inputFileEncoding = null, Encoding outputFileEncoding = null, bool addDescription = false)
        {
            var inencoding = inputFileEncoding ?? Encoding.Default;
            var outencoding = outputFileEncoding ?? Encoding.Default;

            string html = FromString(File.ReadAllText(icsFile, inencoding), addDescription);
            File.WriteAllText(outputfile, html, outencoding);
        }

        public static string FromString(string icsFileContent, bool addDescription = false)
        {
            if (string.IsNullOrWhiteSpace(icsFileContent))
                return string.Empty;

            AppointmentParser oParser = new AppointmentParser();
            Appointment oAppointment = oParser.Parse(icsFileContent);
            if (oAppointment == null || oAppointment.Event == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<table>");

            // A row is added only when its field has a value, so the table can be empty.
            if (oAppointment.Event.Organizer != null && !string.IsNullOrEmpty(oAppointment.Event.Organizer.Cn))
                AddKeyValueToHtml(sb, @_("Organizer#icsFile"), oAppointment.Event.Organizer.Cn);

            if (!string.IsNullOrEmpty(oAppointment.Event.Location))
                AddKeyValueToHtml(sb, @_("Location#icsFile"), oAppointment.Event.Location);

            if (oAppointment.Event.Participants != null)
            {
                // Participants without a common name are dropped. A row is written only if at
                // least one name remains, and the names are joined with ", ".
                var participants = oAppointment.Event.Participants.Select(a => a.Cn).Where(s => !string.IsNullOrEmpty(s));
                if (participants.Any())
                    AddKeyValueToHtml(sb, @_("Participants#icsFile"), StringUtility.Utility.Join(", ", participants));
            }

            if (oAppointment.Event.Start.HasValue)
                AddKeyValueToHtml(sb, @_("Start#icsFile"), oAppointment.Event.Start.Value.ToLocalTime().ToString("g"));
            if (oAppointment.Event.End.HasValue)
                AddKeyValueToHtml(sb, @_("Stop#icsFile"), oAppointment.Event.End.Value.ToLocalTime().ToString("g"));

            // Closed even when no rows were added.
            sb.AppendLine("</table><br/><hr>");

            if (addDescription)
            {
                sb.AppendLine("<br/>");

                // Fixa utf8
                sb.AppendLine(HtmlUtil.FixHtml(EncodingUtility.FixUtf8DecodingProblems(oAppointment.Event.Description), false));
            }

            return sb.ToString();
        }

        private static void AddKeyValueToHtml(StringBuilder html, string key, string value)
        {
            // Only the value is HTML-encoded; the key is inserted as returned by the localizer.
            html.AppendFormat("<tr> <td {0}>{1}:</td> <td {2}>{3}</td> </tr>", TdLabelStyle, key, TdStyle, System.Net.WebUtility.HtmlEncode(value));
            html.AppendLine();
        }
    }
}
