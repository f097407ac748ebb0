/*
 * Converts a configured case search into a DTO holding only the title and two flags. Each flag is
 * true when PartyScopes has at least one scope of the matching marker type; the parties argument
 * is ignored.
 */
using System.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.RelatedSearch;
using System;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class CaseSearchDefinition : NodeSearchDefinitionBase
    {
        public override RelatedSearchBaseDTO ToDTO(List<EsdhParty> parties = null)
        {
            return new RelatedCaseSearchDTO
            {
                Title = Title,
                AllParties = PartyScopes.OfType<AllPartiesScopeDefinition>().Count() > 0,
                InvolvedParties = PartyScopes.OfType<InvolvedPartiesScopeDefinition>().Count() > 0,
            };
        }

    }
}
