/*
 * Maps a party search definition to a DTO holding only its XML Id attribute and its title.
 * PartyIdentifier is held but not copied, and the parties argument is ignored.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.RelatedSearch;
using CsvHelper;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class F2pPartySearchDefinition : SearchDefinitionBase
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        public PartyIdentifierDefinition PartyIdentifier { get; set; }

        public override RelatedSearchBaseDTO ToDTO(List<EsdhParty> parties = null)
        {
            return new F2pPartySearchDTO
            {
                Id = this.Id,
                Title = Title,
            };
        }
    }
}
