/*
 * One step of a new approval process: the approvers, an optional deadline, and the notification
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.F2.Rest.Interface.Parties;

namespace PrivaVia.F2.Rest.Interface.Approvals
{
    public class NewApprovalProcessStepArgs
    {
        public List<PartyReference> Approvers { get; set; }
        public DateTime? Deadline { get; set; }
        /// <summary>
        /// A single string; the constants below are its named values, and nothing in this class
        /// checks it against them.
        /// </summary>
        public string SubscribedToActions { get; set; }

        public const string SubscribedToAction_NoExtraNotifications = "NoExtraNotifications";
        public const string SubscribedToAction_WhenRevisitingAfterReturning = "WhenRevisitingAfterReturning";
        public const string SubscribedToAction_WhenStepChanges = "WhenStepChanges";
        public const string SubscribedToAction_WhenFinallyApproved = "WhenFinallyApproved";
        public const string SubscribedToAction_WhenCommentIsAdded = "WhenCommentIsAdded";
    }
}
