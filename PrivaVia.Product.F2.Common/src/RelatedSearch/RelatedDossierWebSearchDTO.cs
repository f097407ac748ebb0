/*
 * Web search for dossiers built from a URL mask and a list of dossier properties.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.RelatedSearch
{
    public class RelatedDossierWebSearchDTO : RelatedSearchBaseDTO
    {
        public string UrlMask { get; set; }
        public List<string> DossierProperties { get; set; }
    }
}
