using PrivaVia.F2.Rest.Interface.Utilities;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.DistributedRequisitions
{
    [XmlRoot(ElementName = "Requisition", Namespace = "http://privavia.com/casefile/schema/")]
    public class NewRequisitionArgs
    {
        /// <summary>
        /// The requisition's own name. That is, the number that was given to the requisition from the sender.
        /// This property is used to identify the requisition in both sender and receiver's F2.
        /// </summary>
        public long RequisitionNumber { get; set; }

        /// <summary>
        /// The receiving F2's name.
        /// </summary>
        public string AuthorityName { get; set; }

        /// <summary>
        /// The title that will be displayed on the answer-object. In the case when an answer has been , sent it might be a reply (this prefixes the title with 'Re: ').
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The introduction text of the requisition, this is optional.
        /// This text will be applied on the answer mail in the case of no XSLT is present.
        /// </summary>
        public string Introduction { get; set; }

        /// <summary>
        /// The receiver of the request. Must be present in case of no "Foreign Recipients" is set. If both are set, "To" takes precedence.
        /// </summary>
        public Party To { get; set; }

        /// <summary>
        /// The sender of the request.
        /// </summary>
        public Party From { get; set; }

        /// <summary>
        /// The email address to send the answer back to, if not distributed locally. Must be present in case of no "Reply To Id" is set. If both are set, "To" takes precedence.
        /// </summary>
        public Party ReturnTo { get; set; }

        /// <summary>
        /// An optional set of email addresses (contacts in this case).
        /// </summary>
        public Party[] Contributors { get; set; }        

        /// <summary>
        /// The request details, this could be in free text or XHTML.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The deadline at which time the request is due, this is part URGENT and DEADLINE functionality.
        /// </summary>
        public DateTime? Deadline { get; set; }

        /// <summary>
        /// An optional list of request types that can be selected by the requisition-owner.
        /// A requisition can have > 1 type selected.
        /// The list can be predefined in the 'Request Types' enumeration code list, localized on the sender requisition-owner by naming the roots attribute 'label' with a locale value like this: sv-SE
        /// </summary>        
        public PrivaVia.F2.Rest.Interface.Meta.Enumeration[] RequisitionTypes { get; set; }

        /// <summary>
        /// An optional list of assessment types (from requisition-owners) that a reciever can assess.
        /// </summary>        
        public PrivaVia.F2.Rest.Interface.Meta.Enumeration[] ReceiverAssessmentTypes { get; set; }

        /// <summary>
        /// The date and time that the requisition was sent.
        /// </summary>
        public DateTime SentDate { get; set; }

        /// <summary>
        /// The date and time the requisition was created.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// A time-based version control property.
        /// This property is used when updating a requisition, a 409 Conflict Response is returned when this number differs from the number on the requisition in the receiving F2.
        /// It is also used to decide wether requisitions can be indepotently deleted or not (based on the receiving F2 DB + BL).
        /// </summary>
        public int UpdateVersion { get; set; }

        /// <summary>
        /// The Distributed Requisition owner can choose to allow the receiver to specify an assessment on request. 
        /// See Request Assessment Types enumeration code list in respective F2 DB.
        /// </summary>
        public AssessmentVisibilityType AssessmentVisibility { get; set; }

        /// <summary>
        /// The Distributed Requisition owner specifies if the feature receiver assessment shall be enabled for the recipient or not.
        /// </summary>
        public bool EnableReceiverAssessment { get; set; }

        /// <summary>
        /// Distributed Requisition receiver version control.
        /// </summary>
        public int FeatureSetVersion { get; set; }

        /// <summary>
        /// Token in case the sender has enabled authorization.
        /// </summary>
        public string AuthorizationToken { get; set; }

        /// <summary>
        /// The url for link in distributed request mail.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Who may see the receiver's assessment. Never is the default when the value is not set.
        /// </summary>
        public enum AssessmentVisibilityType
        { 
            Never,
            OnlyForReceiverAndReturnTo,
            Always
        }
    }
}
