/*
 * Turns a dossier web search definition into a DTO carrying the title, the URL mask and the
 * dossier property names in DossierArgs order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.RelatedSearch;
using CsvHelper;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class DossierWebSearchDefinition : SearchDefinitionBase
    {
        public DossierUrlSearchDefinition Url { get; set; }

        public override RelatedSearchBaseDTO ToDTO(List<EsdhParty> parties = null)
        {
            var urlMask = Url.Mask;
            // Url and Url.DossierArgs must both be set; an empty DossierArgs list gives an empty
            // property list, and the parties argument is ignored.
            var dossierProperties = Url.DossierArgs.Select(p => p.DossierProperty).ToList();
            return new RelatedDossierWebSearchDTO
            {
                Title = Title,
                UrlMask = urlMask,
                DossierProperties = dossierProperties
            };
        }
    }
}
