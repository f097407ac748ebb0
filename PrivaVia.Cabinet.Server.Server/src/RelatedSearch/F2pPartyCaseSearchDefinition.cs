/*
 * Maps a party case search definition, keyed by its XML Id attribute, to a DTO with the id, the
 * title and the nested party search DTO built from the passed parties. PartyIdentifier is not
 * copied into the DTO.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.RelatedSearch;
using CsvHelper;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class F2pPartyCaseSearchDefinition : SearchDefinitionBase
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        public PartyIdentifierDefinition PartyIdentifier { get; set; }
        public PartySearchDefinition PartySearch { get; set; }

        public override RelatedSearchBaseDTO ToDTO(List<EsdhParty> parties = null)
        {
            return new F2pPartyCaseSearchDTO
            {
                Id = this.Id,
                Title = Title,
                PartySearchDTO = PartySearch.ToDTO(parties),
            };
        }
    }
}
