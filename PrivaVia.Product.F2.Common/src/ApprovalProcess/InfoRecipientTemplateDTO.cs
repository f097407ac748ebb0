/*
 * An info recipient that also records the id of its recipient template.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    public class InfoRecipientTemplateDTO : ApprovalInfoRecipientDTO
    {
        public long RecipientTemplateId { get; set; }
    }
}
