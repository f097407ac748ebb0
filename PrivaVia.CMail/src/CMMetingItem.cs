using PrivaVia.CMail;
using System;
using System.Linq;
using System.Text;

namespace PrivaVia.CMail
{
    public static class CMMetingItem
    {
        /// <summary>
        /// Help method for splitting an iCal line into more lines if it more lines than 75 chars.
        /// </summary>
        public static string FoldICalLine(string line)
        {
            // The maximum length of a line is 75 chars. If more chars are needed, a continuation line must be insertet.
            // The beginning of that line must have a tab (\t)
            StringBuilder sb = new StringBuilder(line.Length + (line.Length / 75) * 3);

            // Example: a 160-char line gives chunks of 75, 75 and 10, joined by CRLF plus tab.
            int start = 0;

            // Always add first max 75 chars
            sb.Append(line, 0, Math.Min(75, line.Length));
            start = 75;
            while (start < line.Length)
            {
                sb.Append("\r\n\t");
                sb.Append(line, start, Math.Min(75, line.Length - start));
                start += 75;
            }

            return sb.ToString();
        }

        /// <summary>
        /// The sortable "s" format without dashes and colons, e.g. 2024-03-05T14:30:00 becomes
        /// 20240305T143000; no zone suffix is added.
        /// </summary>
        public static string GetDateAsString(DateTime date)
        {
            string str = date.ToString("s").Replace("-", "").Replace(":", "");

            return str;
        }

        /// <summary>
        /// A UTC offset as iCalendar writes it: sign, two-digit hours and two-digit minutes, e.g. +0100 or -0500.
        /// </summary>
        public static string FormatUtcOffset(TimeSpan offset)
        {
            return (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hhmm");
        }

        /// <summary>
        /// Text for a property value such as DESCRIPTION, with each line break written as an escaped \n.
        /// </summary>
        public static string EscapeLineBreaks(string text)
        {
            return (text ?? string.Empty).Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }
    }
}
