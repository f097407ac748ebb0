/*
 * Search filter over requisition states. Each named status owns its own bit, so statuses combine
 * with bitwise OR; for example, Sent | Retracted is 0x02 | 0x08 = 0x0A. NoneSelected, at zero, is
 * the empty selection.
 */
using System;
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic
{
    /// <summary>
    /// The twelve single-bit statuses run from 0x01 up to 0x800 with no overlap, so a test such as
    /// (value &amp; Executed) != 0 isolates one status.
    /// </summary>
    [FlagsAttribute]
    public enum RequisitionSearchStatuses
    {
        [Description("None Selected#RequisitionSearch")]
        NoneSelected = 0x00,

        [Description("Requisition created#RequisitionSearch")]
        Created = 0x01,

        [Description("Requisition sent#RequisitionSearch")]
        Sent = 0x02,

        [Description("Changed#RequisitionSearch")]
        Changed = 0x04,

        [Description("Retracted#RequisitionSearch")]
        Retracted = 0x08,

        [Description("Forwarded#RequisitionSearch")]
        Forwarded = 0x10,

        // This is used when "accepted atomically", typically through a service processor.
        [Description("Requisition accepted#RequisitionSearch")]
        Accepted = 0x20,

        // This is used when "accepted interactively", typically through the task guide.
        [Description("Requisition accepted with comment#RequisitionSearch")]
        AcceptedWithComment = 0x40,

        [Description("Requisition rejected#RequisitionSearch")]
        Rejected = 0x80,

        [Description("Reply dossier created#RequisitionSearch")]
        ReplyDossierCreated = 0x100,

        [Description("Executed#RequisitionSearch")]
        Executed = 0x200,

        [Description("Ended#RequisitionSearch")]
        Ended = 0x400,

        [Description("Ended with assessment#RequisitionSearch")]
        EndedWithAssessment = 0x800,

        /// <summary>
        /// -1 has every bit set in two's complement, so All contains each defined status and any
        /// bit above 0x800 as well.
        /// </summary>
        [Description("All#RequisitionSearch")]
        All = -1
    }
}
