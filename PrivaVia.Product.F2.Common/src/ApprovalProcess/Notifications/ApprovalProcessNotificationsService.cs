/*
 * Defines requests and replies for approval process notifications: fetching them by dossier node
 * or by template, and saving the subscribed actions for the responsible party, for each step and
 * for each subscriber. The saved shape mirrors the returned DTO, which groups responsible,
 * per-step and per-subscriber items that each hold a SubscribedToApprovalProcessActions value.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.Notifications
{
    public class GetNotificationItemsArgs
    {
        public long DossierNodeId { get; set; }
    }

    public class GetTemplateNotificationItemsArgs
    {
        public long TemplateId { get; set; }
    }

    public class SaveNotificationItemsArgs
    {
        public long DossierNodeId { get; set; }
        public SubscribedToApprovalProcessActions Responsible { get; set; }
        public List<SaveNotificationStepItem> Steps { get; set; }
        public List<SaveNotificationSubscriberItem> Subscribers { get; set; }

        /// <summary>
        /// Both lists start empty, so callers can add items at once and an unfilled request sends
        /// no step or subscriber entries; Responsible is not initialized.
        /// </summary>
        public SaveNotificationItemsArgs()
        {
            Steps = new List<SaveNotificationStepItem>();
            Subscribers = new List<SaveNotificationSubscriberItem>();
        }
    }

    public class SaveNotificationStepItem
    {
        public int StepNumber { get; set; }
        public SubscribedToApprovalProcessActions Actions { get; set; }
    }

    public class SaveNotificationSubscriberItem
    {
        /// <summary>
        /// Id is nullable while DocId is not, the same pairing as SubscriptionId and DocId on the
        /// returned subscriber item.
        /// </summary>
        public long? Id { get; set; }
        public int DocId { get; set; }
        public SubscribedToApprovalProcessActions Actions { get; set; }
    }

    public class ApprovalProcessNotificationItemsDTO
    {
        public ApprovalProcessResponsibleNotificationItemDTO Responsible { get; set; }
        public List<ApprovalProcessStepNotificationItemDTO> Approvers { get; set; }
        public List<ApprovalProcessSubscriberNotificationItemDTO> Subscribers { get; set; }

        /// <summary>
        /// Approvers and Subscribers start empty, but Responsible stays null until set.
        /// </summary>
        public ApprovalProcessNotificationItemsDTO()
        {
            Approvers = new List<ApprovalProcessStepNotificationItemDTO>();
            Subscribers = new List<ApprovalProcessSubscriberNotificationItemDTO>();
        }
    }

    public class ApprovalProcessNotificationItemDTO
    {
        public SubscribedToApprovalProcessActions NotificationTypes { get; set; }
    }

    public class ApprovalProcessResponsibleNotificationItemDTO : ApprovalProcessNotificationItemDTO
    {
    }

    public class ApprovalProcessStepNotificationItemDTO : ApprovalProcessNotificationItemDTO
    {
        public int StepNumber { get; set; }
    }

    public class ApprovalProcessSubscriberNotificationItemDTO : ApprovalProcessNotificationItemDTO
    {
        public long? SubscriptionId { get; set; }
        public int DocId { get; set; }
        public string DisplayTitle { get; set; }
    }
}
