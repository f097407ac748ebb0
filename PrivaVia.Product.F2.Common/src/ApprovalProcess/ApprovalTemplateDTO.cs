/*
 * Describes a reusable approval process template: the process data plus template id, owner
 * document id, name, document title, the responsible's subscribed actions and a relative deadline.
 */
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    public class ApprovalTemplateDTO : ApprovalProcessDTO
    {
        public long ApprovalTemplateId { get; set; }
        public int TemplateOwner_DocId { get; set; }
        public string TemplateName { get; set; }
        public string ApprovalDocumentTemplateTitle { get; set; }
        public SubscribedToApprovalProcessActions ResponsibleActions { get; set; }
        
        public RelativeDate RelativeDeadline { get; set; }
    }
}
