/*
 * Holds a list of template summaries, each carrying only an id, name, location and external id.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    public class ApprovalTemplatesSummaryDTO
    {
        public List<ApprovalTemplateSummaryDTO> Templates { get; set; }

        public ApprovalTemplatesSummaryDTO()
        {
            // Starting with an empty list lets callers add summaries without checking for null
            // first.
            Templates = new List<ApprovalTemplateSummaryDTO>();
        }
    }

    public class ApprovalTemplateSummaryDTO
    {
        public long Template_Id { get; set; }
        public string TemplateName { get; set; }
        public string TemplateLocation { get; set; }
        public string ExternalId { get; set; }
    }
}
