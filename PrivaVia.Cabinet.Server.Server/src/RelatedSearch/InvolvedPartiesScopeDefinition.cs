/*
 * Empty marker scope; its presence in PartyScopes sets the InvolvedParties flag.
 */
using PrivaVia.F2;
using PrivaVia.F2.UIRules;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class InvolvedPartiesScopeDefinition : PartyScopeDefinitionBase
    {
    }
}
