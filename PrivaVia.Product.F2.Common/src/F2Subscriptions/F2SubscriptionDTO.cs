using PrivaVia.Product.F2.Common.ApprovalProcess.Notifications;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;
using System;

namespace PrivaVia.Product.F2.Common.F2Subscriptions
{
    public class F2SubscriptionDTO
    {
        public long Id { get; set; }
        public EsdhParty Subscriber { get; set; }
        public SubscribedToApprovalProcessActions SubscriptionType { get; set; }

        public F2Dossier SubscriptionDossier { get; set; }
        public F2SubscriptionActions Action { get; set; }

        /// <summary>
        /// In some cases, it is desireable to convert the EsdhParty of this class to an 
        /// ApprovalProcessSubscriberNotificationItemDTO, which is what the client is using for lists and GridDatas. This method takes
        /// care of that conversion
        /// </summary>
        public ApprovalProcessSubscriberNotificationItemDTO ToDTO()
        {
            // Subscriber must be non-null and have a DocId, because the cast of a null nullable
            // DocId throws. SubscriptionDossier and Action are not carried into the DTO.
            var dto = new ApprovalProcessSubscriberNotificationItemDTO()
            {
                SubscriptionId = Id,
                DocId = (int)Subscriber.DocId,
                DisplayTitle = Subscriber.DisplayTitle,
                NotificationTypes = SubscriptionType,

            };


            return dto;
        }
    }
}
