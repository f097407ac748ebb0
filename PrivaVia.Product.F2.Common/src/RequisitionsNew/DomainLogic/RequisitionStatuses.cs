/*
 * Lists the states a requisition can hold, each with a fixed number and, except None, a
 * Description attribute. RequisitionStatusesExtensions.IsBeforeReceiverAcceptance sorts ten of
 * these states into before or after receiver acceptance and throws for every other value.
 */
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic
{
    /// <summary>
    /// Values are explicit, so reordering members does not change stored numbers; None = 0 is the
    /// default of an unset field.
    /// </summary>
    public enum RequisitionStatuses
    {
        /// <summary>
        /// Has no Description, and IsBeforeReceiverAcceptance throws for it.
        /// </summary>
        None = 0,

        /// <summary>
        /// Descriptions are localization keys with the NewRequisitions context.
        /// </summary>
        [Description("Requisition under creation#NewRequisitions")]
        Creating = 1,

        [Description("Retracted#NewRequisitions")]
        Retracted = 2,

        [Description("Requisition created#NewRequisitions")]
        Created = 3,

        /// <summary>
        /// IsBeforeReceiverAcceptance lists neither this state nor EditedAfterSent, so both reach
        /// its throwing default.
        /// </summary>
        [Description("In editing mode#NewRequisitions")]
        InEditingMode = 4,

        [Description("Requisition sent#NewRequisitions")]
        Sent = 5,

        [Description("Forwarded#NewRequisitions")]
        Forwarded = 6,

        [Description("Edited after sent#NewRequisitions")]
        EditedAfterSent = 7,

        [Description("Requisition rejected#NewRequisitions")]
        Rejected = 8,

        [Description("Reply dossier created not accepted#NewRequisitions")]
        ReplyDossierCreatedNotAccepted = 9,

        [Description("Requisition accepted#NewRequisitions")]
        Accepted = 10,

        /// <summary>
        /// Counts as after receiver acceptance, like Accepted.
        /// </summary>
        [Description("Requisition accepted with comment#NewRequisitions")]
        AcceptedWithComment = 11,

        [Description("Reply dossier created#NewRequisitions")]
        ReplyDossierCreated = 12,

        [Description("Completed#NewRequisitions")]
        Completed = 13,

        /// <summary>
        /// Counts as before receiver acceptance, together with Retracted, Created and Sent.
        /// </summary>
        [Description("Ended#NewRequisitions")]
        Ended = 14,

        /// <summary>
        /// IsBeforeReceiverAcceptance lists none of the values 15 to 22, so it throws for each of
        /// them.
        /// </summary>
        [Description("Ended with assessment#NewRequisitions")]
        EndedWithAssessment = 15,

        [Description("Answer sent earlier#NewRequisitions")]
        AnswerSentEarlier = 16,

        [Description("Answer sent and seen#NewRequisitions")]
        AnswerAndSeen = 17,

        [Description("Executed#NewRequisitions")]
        Executed = 18,

        /// <summary>
        /// The descriptions pair this state with the next one: opened without a comment here, and
        /// opened with a comment at 20.
        /// </summary>
        [Description("Requisition opened#NewRequisitions")]
        RequisitionNotComment = 19,

        [Description("Requisition opened with comment#NewRequisitions")]
        RequisitionOpenedAndComment = 20,

        [Description("Response approved#NewRequisitions")]
        ResponseApproved = 21,

        [Description("Response not approved#NewRequisitions")]
        ResponseNotApproved = 22
    }
}
