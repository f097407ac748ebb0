/*
 * Bundles a party with its field data, its property data and a string path to its organization.
 */
using PrivaVia.Product.F2.Common.PartyProperties;
using PrivaVia.F2.CSearch.Common;

namespace PrivaVia.Product.F2.Common.Party
{
    public class PartyInfoDTO
    {
        public string[] PathToOrganization;
        public EsdhParty Party { get; set; }
        public StringsKeyValuePair[] PartyFieldsData { get; set; }
        public PartyPropertiesDTO PartyPropertiesDTO { get; set; }
    }
}
