/*
 * Reacts to F2 Manager case-changed domain events by scheduling a timed push notification for the
 * case's meeting. Only active cases that have a visible start date, and whose meeting has a time
 * set, lead to a message. The message is queued for the calendar day of the visible start date
 * plus the configured time of day.
 */
using PrivaVia.Cabinet.Server.Server.MeetingOrganizer;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Utility;
using log4net;
using System;
using PushService.Messages;

namespace PrivaVia.Cabinet.Server.Server.F2Manager;

public class F2ManagerPushHandler : IDomainEventHandler<F2ManagerCaseChangedDomainEvent>
{
    private static ILog _logger = LogManager.GetLogger(typeof(F2ManagerPushHandler));
    private PushNotificationsHandler _notificationsHandler;

    /// <summary>
    /// The setting is read again on every access, so changes take effect for the next event.
    /// </summary>
    private TimeSpan NotificationTimeOfDay =>
        (TimeSpan)F2ManagerAppSettings.F2ManagerNotificationTimeOfDay;

    
    public F2ManagerPushHandler()
    {
        _notificationsHandler = new PushNotificationsHandler();
    }

    public void Handle(F2ManagerCaseChangedDomainEvent e)
    {
        _logger.DebugFormat("F2ManagerCaseChanged triggered");
        var aCase = e.Data;
        if (aCase.Active && aCase.VisibleStartDate != null)
        {
            var meetingService = new AgendaMeetingService();
            var meeting = meetingService.GetMeeting(new GetMeetingArgs { MeetingId = aCase.MeetingId });
            if (meeting.MeetingTime != null)
            {
                PushServiceMeetingEvent meetingEvent =
                    PushNotificationsHandler.CreateMeetingEvent(new MeetingId(aCase.MeetingId),
                        nameof(F2ManagerPushHandler));
                // Date drops the time part. For example, a start at 15:40 with an 08:00 setting is
                // queued for 08:00 on that same day, even when that moment has already passed.
                DateTime timeToSend = aCase.VisibleStartDate.Value.Date + NotificationTimeOfDay;
                _logger.DebugFormat("Queueing push messages at {0}", timeToSend);
                _notificationsHandler.SendTimedMessage(meetingEvent, timeToSend);
            }
        }
    }
}
