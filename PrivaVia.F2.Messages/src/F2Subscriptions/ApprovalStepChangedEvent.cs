/*
 * Subscription event for a change of step in an approval process, keyed through the base by object
 * id and subscription type. It also records the process, whether progress was returned or resumed
 * in full, the previous step, the acting user's doc id, organization and urgent session, and the
 * users to notify.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.Messages.F2Subscriptions
{
    public class ApprovalStepChangedEvent : SubscriptionsBaseEvent
    {
        public ApprovalStepChangedEvent(long objectId, int subscriptionType, long approvalProcessId, bool wasReturnedOrResumedWithAllProgress, long? previousStepId, int actingUserDocId, int? actingUserOrganizationId, DateTime? actingUserUrgentSession, IEnumerable<int> usersToNotifyDocIds) : base(objectId, subscriptionType)
        {
            ApprovalProcessId = approvalProcessId;
            WasReturnedOrResumedWithAllProgress = wasReturnedOrResumedWithAllProgress;
            PreviousStepId = previousStepId;
            ActingUserDocId = actingUserDocId;
            ActingUserOrganizationId = actingUserOrganizationId;
            ActingUserUrgentSession = actingUserUrgentSession;
            // The notify ids are copied into a new HashSet, which drops duplicates. A null
            // sequence throws ArgumentNullException.
            UsersToNotifyDocIds = new HashSet<int>(usersToNotifyDocIds);
        }

        public long ApprovalProcessId { get; set; }
        public bool WasReturnedOrResumedWithAllProgress { get; set; }
        public long? PreviousStepId { get; set; }
        /// <summary>
        /// The acting-user values and the notify set are get-only and can be set only in the
        /// constructor, while the process fields above stay writable.
        /// </summary>
        public int ActingUserDocId { get; }
        public int? ActingUserOrganizationId { get; }
        public DateTime? ActingUserUrgentSession { get; }
        public HashSet<int> UsersToNotifyDocIds { get; }
    }
}
