/*
 * Turns a case web search definition into a DTO carrying the title, the URL mask and the case
 * property names in CaseArgs order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.RelatedSearch;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{

    public class CaseWebSearchDefinition : SearchDefinitionBase
    {
        public CaseUrlSearchDefinition Url { get; set; }

        public override RelatedSearchBaseDTO ToDTO(List<EsdhParty> parties = null)
        {
            var urlMask = Url.Mask;
            // Url and Url.CaseArgs must both be set; an empty CaseArgs list gives an empty
            // property list, and the parties argument is ignored.
            var caseProperties = Url.CaseArgs.Select(p => p.CaseProperty).ToList();
            return new RelatedCaseWebSearchDTO
            {
            
                Title = Title,
                UrlMask = urlMask,
                CaseProperties = caseProperties
            };
        }
    }
}
