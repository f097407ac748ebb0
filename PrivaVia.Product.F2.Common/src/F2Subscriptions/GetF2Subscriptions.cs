/*
 * Query arguments for fetching the subscriptions on one object, optionally with a subscription
 * type as well.
 */
using PrivaVia.Database;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;

namespace PrivaVia.Product.F2.Common.F2Subscriptions
{
    public class GetF2Subscriptions
    {
        public long SubscriptionObjectId { get; set; }
        /// <summary>
        /// Left null by the one-argument and parameterless constructors; only the two-argument
        /// constructor sets it.
        /// </summary>
        public F2SubscriptionTypes? F2SubscriptionType { get; set; }

        public GetF2Subscriptions (long subscriptionObjectId, F2SubscriptionTypes f2SubscriptionType)
        {
            SubscriptionObjectId = subscriptionObjectId;
            F2SubscriptionType = f2SubscriptionType;
        }

        public GetF2Subscriptions(long subscriptionObjectId)
        {
            SubscriptionObjectId = subscriptionObjectId;
        }

        public GetF2Subscriptions()
        {

        }
    }
}
