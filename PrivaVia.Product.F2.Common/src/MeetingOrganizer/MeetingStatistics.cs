/*
 * Collects meeting and forum titles for an item and renders them as localized text. PrintToString
 * gives one fixed message when both lists are empty.
 */
using System.Collections.Generic;
using System.Text;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class MeetingStatistics
    {
        /// <summary>
        /// Localizes the message texts in PrintToString.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public int OnNumberOfMeetings { get; set; }

        public List<string> ForumTitles { get; set; }

        public List<string> MeetingTitles { get; set; }

        public MeetingStatistics()
        {
            MeetingTitles = new List<string>();
            ForumTitles = new List<string>();
        }
        
        /// <summary>
        /// Meetings are listed before forums, each list under its own heading and only if it is
        /// non-empty. Every line ends with a newline; for example, one meeting "Board" gives the
        /// heading and then "  Board".
        /// </summary>
        public string PrintToString()
        {
            if (MeetingTitles.Count == 0 && ForumTitles.Count ==0)
            {
                return _("Not being processed");
            }

            StringBuilder builder = new StringBuilder();
            if (MeetingTitles.Count > 0)
            {
                builder.AppendLine(_("Being processed on the following meeting(s):"));

                foreach (string meetingTitle in MeetingTitles)
                {
                    builder.AppendLine("  " + meetingTitle);
                }
            }

            if (ForumTitles.Count > 0)
            {
                builder.AppendLine(_("To be processed by the following meeting forum(s):"));

                foreach (string forumTitle in ForumTitles)
                {
                    builder.AppendLine("  " + forumTitle);
                }
            }

            return builder.ToString();
        }
    }
}
