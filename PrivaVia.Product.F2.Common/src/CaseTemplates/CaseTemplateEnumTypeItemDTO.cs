/*
 * A case template item whose value is a list of enum type entries.
 */
using PrivaVia.Product.F2.Common.EnumType;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplateEnumTypeItemDTO : CaseTemplateItemDTO
    {
        public List<EnumTypeItemInfo> EnumTypeItems { get; set; }
    }
}
