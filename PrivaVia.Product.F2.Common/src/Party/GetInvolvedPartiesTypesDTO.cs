/*
 * Result of that lookup: the active party types and the matching registry parties.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Party
{
    public class GetInvolvedPartiesTypesDTO
    {
        public List<EnumTypeItem> ActivePartyTypes { get; set; }

        public List<EsdhParty> RegistryParties { get; set; }
    }
}
