/*
 * Wraps the id-and-title pairs returned for a template title listing.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class GetCaseTemplatesTitlesDTO
    {
        public List<CaseTemplateTitleDTO> CaseTemplateTitleDTOs { get; set; }
    }
}
