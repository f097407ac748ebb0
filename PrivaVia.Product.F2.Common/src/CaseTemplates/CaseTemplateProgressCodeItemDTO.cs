/*
 * A case template item whose value is one progress code object.
 */
using PrivaVia.Product.F2.Common.ProgressCodes;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplateProgressCodeItemDTO : CaseTemplateItemDTO
    {
        public ProgressCode ProgressCode { get; set; }
    }
}
