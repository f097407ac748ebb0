/*
 * Describes one subscription to create or change. It is either built empty or filled from a saved
 * notification subscriber for a given dossier node.
 */
using PrivaVia.Product.F2.Common.ApprovalProcess.Notifications;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;
using System;

namespace PrivaVia.Product.F2.Common.F2Subscriptions
{
    public class F2SubscriptionArgs
    {
        public long? Id { get; set; }
        public SubscribedToApprovalProcessActions SubscriptionType { get; set; }
        public F2SubscriptionActions Action { get; set; }
        public long SubscriberDocId { get; set; }
        public long? SubscriptionObjectId { get; set; }

        public F2SubscriptionArgs()
        {

        }

        /// <summary>
        /// Copies the subscriber's id, actions and doc id, and uses the dossier node as the
        /// subscribed object. Action is not set here and keeps its enum default.
        /// </summary>
        public F2SubscriptionArgs (SaveNotificationSubscriberItem subscriber, long dossierNodeId)
        {
            Id = subscriber.Id;
            SubscriptionType = subscriber.Actions;
            SubscriberDocId = subscriber.DocId;
            SubscriptionObjectId = dossierNodeId;
        }
    }
}
