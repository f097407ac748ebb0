/*
 * Notification for a new meeting or a changed meeting time. Unlike the dossier messages, its merge
 * data is built by hand from a localized heading, the title and a formatted time, not converted
 * from the object. The payload sends the numeric meeting id, the time and the change flag. Logging
 * adds the same id and flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using PushService.Common;
using MeetingOrganizer = PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PushService.Messages
{
    public class PushServiceMeetingMessage : PushServiceBaseMessage
    {
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public MeetingOrganizer.MeetingId MeetingId { get; [UsedImplicitly] set; }
        public string MeetingTitle { get; [UsedImplicitly] set; }
        public DateTime MeetingTime { get; [UsedImplicitly] set; }
        public bool IsChangedMeetingTime { get; [UsedImplicitly] set; }

        public override Dictionary<string, object> CustomItems =>
            new Dictionary<string, object>
            {
                { "Type", (int) Type },
                { "MeetingId", MeetingId.Id },
                { "MeetingTime", MeetingTime },
                { "IsChangedMeetingTime", IsChangedMeetingTime },
            };

        public override Hashtable GenerateTemplateMergeData()
        {
            var result = new Hashtable();
            // The change flag picks the heading: true gives the localized "Changed time of
            // meeting" and false gives "New meeting". Both key casings get the same text.
            result[@"type"] = IsChangedMeetingTime ? _(@"Changed time of meeting") : _(@"New meeting");
            result[@"Type"] = IsChangedMeetingTime ? _(@"Changed time of meeting") : _(@"New meeting");
            result.Add("title", MeetingTitle);
            // Short date and short time are joined by a space, both formatted with the current
            // culture.
            result.Add("time", MeetingTime.ToShortDateString() + " " + MeetingTime.ToShortTimeString());
            return result;
        }

        public override PushNotificationMessageType Type => PushNotificationMessageType.Meeting;

        public override Dictionary<string, object> LogProperties
        {
            get
            {
                var properties = base.LogProperties;
                properties["MeetingId"] = MeetingId.Id;
                properties["IsChangedMeetingTime"] = IsChangedMeetingTime;

                return properties;
            }
        }
    }
}
