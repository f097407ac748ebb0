/*
 * Carries the keywords returned for a dossier.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Keywords
{
    public class GetDossierKeywordsDTO
    {
        public List<KeyWord> Keywords { get; set; }
    }
}
