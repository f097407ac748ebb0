/*
 * Carries only the id of a requested delayed action.
 */
namespace PrivaVia.F2.Messages.F2Subscriptions
{
    public class DelayedActionRequestedEvent
    {
        public DelayedActionRequestedEvent(long actionId)
        {
            ActionId = actionId;
        }

        public long ActionId { get; set; }
    }
}
