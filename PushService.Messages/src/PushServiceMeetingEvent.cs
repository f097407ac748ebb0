/*
 * Event raised for a meeting and identified by a MeetingOrganizer.MeetingId. Its type is Meeting,
 * and it logs the meeting id.
 */
using PrivaVia.Product.F2.Common;
using PushService.Common;
using MeetingOrganizer = PrivaVia.Product.F2.Common.MeetingOrganizer;
using System.Collections.Generic;

namespace PushService.Messages
{
    public class PushServiceMeetingEvent : PushServiceBaseEvent
    {
        public PushServiceMeetingEvent()
        {
        }

        public MeetingOrganizer.MeetingId MeetingId { get; set; }

        public override Dictionary<string, object> LogProperties
        {
            get
            {
                var properties = base.LogProperties;
                // Logs the whole MeetingId value, while the meeting message logs only
                // MeetingId.Id.
                properties["MeetingId"] = MeetingId;

                return properties;
            }
        }

        public override PushServiceEventType Type => PushServiceEventType.Meeting;
    }
}
