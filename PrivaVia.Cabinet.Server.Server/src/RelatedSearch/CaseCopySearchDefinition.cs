/*
 * Converts a configured case-copy search into its DTO, turning the party scope list into two flags
 * and nesting the attached party search's DTO, which receives the parties list.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.RelatedSearch;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class CaseCopySearchDefinition : NodeSearchDefinitionBase
    {
        /// <summary>
        /// Must be set before ToDTO, which dereferences it without a check.
        /// </summary>
        public PartySearchDefinition PartySearch { get; set; }

        public override RelatedSearchBaseDTO ToDTO(List<EsdhParty> parties = null)
        {
            return new RelatedCaseCopySearchDTO
            {
                Title = Title,
                AllParties = PartyScopes.OfType<AllPartiesScopeDefinition>().Count() > 0,
                InvolvedParties = PartyScopes.OfType<InvolvedPartiesScopeDefinition>().Count() > 0,
                PartySearchDTO = PartySearch.ToDTO(parties),
            };
        }
    }
}
