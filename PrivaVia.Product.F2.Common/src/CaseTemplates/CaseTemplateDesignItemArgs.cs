/*
 * Request data for one design item: the identity reference kind plus the references chosen for it,
 * given as strings.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.DataTemplates;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplateDesignItemArgs : DataTemplateItemArgs
    {
        public IdentityReferenceItemType Type { get; set; }
        public List<string> References { get; set; }
    }
}
