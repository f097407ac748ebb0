/*
 * Four nullable requisition timestamps; any of them may be null when no value is held.
 */
using System;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public interface IRequisitionDTO
    {
        DateTime? AnswerSentDateTime { get; }

        DateTime? Deadline { get; }

        DateTime? ExecutedDate { get; }

        DateTime? ApprovalApprovedDateTime { get; }
    }
}
