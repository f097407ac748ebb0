/*
 * Wraps the list of subscription changes that are sent together in one update request.
 */
using PrivaVia.Product.F2.Common.ApprovalProcess.Notifications;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.F2Subscriptions
{
    public class F2SubscriptionsArgs
    {
        public List<F2SubscriptionArgs> UpdateSubscriptions { get; set; }
    }
}
