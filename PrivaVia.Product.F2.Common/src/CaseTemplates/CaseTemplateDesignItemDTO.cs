/*
 * Describes one design item as read back: its identity reference kind and the selected references
 * as full reference objects.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.DataTemplates;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplateDesignItemDTO : DataTemplateItemDTO
    {
        public IdentityReferenceItemType Type { get; set; }
        public List<IdentityReferenceDTO> SelectedItems { get; set; }
    }
}
