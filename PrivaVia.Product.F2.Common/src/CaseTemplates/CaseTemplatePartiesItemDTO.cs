/*
 * A case template item whose value is a list of parties.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplatePartiesItemDTO : CaseTemplateItemDTO
    {
        public List<EsdhParty> Parties { get; set; }
    }
}
