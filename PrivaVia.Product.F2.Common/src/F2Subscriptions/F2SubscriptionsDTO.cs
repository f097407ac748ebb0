/*
 * Wraps a list of subscriptions so they can be passed around as one object.
 */
using PrivaVia.Product.F2.Common.ApprovalProcess.Notifications;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.F2Subscriptions
{
    public class F2SubscriptionsDTO
    {
        public List<F2SubscriptionDTO> F2Subscriptions { get; set; }
    }
}
