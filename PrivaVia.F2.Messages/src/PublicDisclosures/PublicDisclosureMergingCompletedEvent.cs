/*
 * Completion and failure messages for a public-disclosure merge, both built from the initiating
 * message. The failure type extends the completion type with the exception.
 */
using System;

namespace PrivaVia.F2.Messages.PublicDisclosures
{
    public class PublicDisclosureMergingCompletedEvent
    {
        public int RequestingUserStaffId { get; set; }
        public long CaseNodeId { get; set; }
        public long DossierNodeIdForMergedPublicDisclosure { get; set; }
        public long DossiersMassOperationId { get; set; }
        public long MassOperationId { get; set; }

        public PublicDisclosureMergingCompletedEvent() {}
        /// <summary>
        /// Copies the ids and the requesting staff id. The initiator's DossierNodeIdForCreatedPDFs
        /// becomes DossierNodeIdForMergedPublicDisclosure. A null message throws
        /// NullReferenceException.
        /// </summary>
        public PublicDisclosureMergingCompletedEvent(PublicDisclosureMergingInitiatedEventBase message)
        {
            CaseNodeId = message.CaseNodeId;
            DossiersMassOperationId = message.DossiersMassOperationId;
            MassOperationId = message.MassOperationId;
            RequestingUserStaffId = message.RequestingUserStaffId;
            DossierNodeIdForMergedPublicDisclosure = message.DossierNodeIdForCreatedPDFs;
        }
    }

    /// <summary>
    /// As a subclass, a failure also matches any type check for
    /// PublicDisclosureMergingCompletedEvent. Code that branches on both must test for the failure
    /// type first.
    /// </summary>
    public class PublicDisclosureMergingFailedEvent : PublicDisclosureMergingCompletedEvent
    {
        public Exception Exception { get; set; }

        public PublicDisclosureMergingFailedEvent() { }
        public PublicDisclosureMergingFailedEvent(PublicDisclosureMergingInitiatedEventBase message, Exception e) : base(message)
        {
            Exception = e;
        }
    }
}
