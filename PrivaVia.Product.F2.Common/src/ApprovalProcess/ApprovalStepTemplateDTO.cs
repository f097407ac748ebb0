/*
 * Extends the approval step with a template step id and a relative deadline.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    public class ApprovalStepTemplateDTO : ApprovalStepDTO
    {
        public long StepTemplateId { get; set; }
        public RelativeDate RelativeDeadline { get; set; }
    }
}
