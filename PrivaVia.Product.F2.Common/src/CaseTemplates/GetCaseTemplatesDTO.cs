/*
 * Wraps the list of case templates returned by a query.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class GetCaseTemplatesDTO
    {
        public List<CaseTemplateDTO> CaseTemplateDTOs { get; set; }
    }
}
