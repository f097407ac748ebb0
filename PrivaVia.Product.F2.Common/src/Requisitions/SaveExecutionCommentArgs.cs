/*
 * Carries a comment to store on a requisition's execution, keyed by the requisition id.
 */
using System.Diagnostics;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    [DebuggerDisplay("Save comment on Execution [{" + nameof(Comment) + "}]")]
    public class SaveExecutionCommentArgs
    {
        public long RequisitionId { get; set; }
        public string Comment { get; set; }
    }
}
