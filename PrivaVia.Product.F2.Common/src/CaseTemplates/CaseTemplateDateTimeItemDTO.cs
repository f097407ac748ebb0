/*
 * A case template item whose value is an optional date and time.
 */
using System;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplateDateTimeItemDTO : CaseTemplateItemDTO
    {
        public DateTime? SelectedDateTime { get; set; }
    }
}
