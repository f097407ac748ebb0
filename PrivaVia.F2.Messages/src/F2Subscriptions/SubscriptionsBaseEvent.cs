/*
 * Base for subscription events. It identifies the affected object by id and a subscription type
 * held as a plain int.
 */
namespace PrivaVia.F2.Messages.F2Subscriptions
{
    public class SubscriptionsBaseEvent
    {
        public SubscriptionsBaseEvent(long objectId, int subscriptionType)
        {
            ObjectId = objectId;
            SubscriptionType = subscriptionType;
        }

        public long ObjectId { get; set; }
        public int SubscriptionType { get; set; }
    }
}
