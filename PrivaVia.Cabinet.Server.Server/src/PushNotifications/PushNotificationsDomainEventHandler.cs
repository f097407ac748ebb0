/*
 * Reacts to a raised system-message domain event by building a push system message from the
 * event's data and origin and publishing it through a new push handler.
 */
using PrivaVia.Cabinet.Server.Server.SystemMessage;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.PushNotifications
{
    public class PushNotificationsDomainEventHandler : IDomainEventHandler<SystemMessageRaisedDomainEvent>
    {
        public void Handle(SystemMessageRaisedDomainEvent e)
        {
            var item = PushNotificationsHandler.CreateSystemPushMessage(e.Data, e.Origin);
            new PushNotificationsHandler().SendMessage(item);
        }
    }
}
