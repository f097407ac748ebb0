/*
 * Returns template designs together with a LastModified timestamp for the result.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class GetCaseTemplatesDesignDTO
    {
        public DateTime LastModified { get; set; }

        public List<CaseTemplateDesignDTO> CaseTemplateDTOs { get; set; }
    }
}
