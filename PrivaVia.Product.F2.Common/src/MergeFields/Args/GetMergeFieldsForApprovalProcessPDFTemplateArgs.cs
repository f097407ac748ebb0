/*
 * Merge-field request arguments that name an approval process by id; the parameterless constructor
 * is only for serialization and leaves ApprovalProcessId at zero.
 */
namespace PrivaVia.Product.F2.Common.MergeFields.Args
{
    public class GetMergeFieldsForApprovalProcessPDFTemplateArgs : GetMergeFieldsArgsBase
    {
        public long ApprovalProcessId { get; set; }

        [System.Obsolete("For serialization only")]
        public GetMergeFieldsForApprovalProcessPDFTemplateArgs()
        {
            // Needed for serialization! Do not use...
        }

        public GetMergeFieldsForApprovalProcessPDFTemplateArgs(long approvalProcessId)
        {
            ApprovalProcessId = approvalProcessId;
        }
    }
}
