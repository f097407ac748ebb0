/*
 * An approver that also records the id of its approver template.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    public class ApproverTemplateDTO : ApproverDTO
    {
        public long ApproverTemplateId
        {
            get;
            set;
        }
    }
}
