/*
 * Requisition values for a tooltip: creator, receiver, description and two nullable deadlines.
 */
using System;

namespace PrivaVia.Product.F2.Common.Requisitions {
    public interface IHandleRequisitionTooltip {
        DateTime? RequisitionInternalDeadline { get; }
        DateTime? RequisitionDeadline { get; }
        string RequisitionCreatedByName { get; }
        string RequisitionReceiverName { get; }
        string RequisitionDescription { get; }
    }
}
