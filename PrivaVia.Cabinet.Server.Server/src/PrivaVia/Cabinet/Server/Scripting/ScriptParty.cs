/*
 * Pairs an EsdhParty with its party-type enum item, which is looked up once at construction from
 * DossierPartyTypeId.
 */
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Scripting
{
    public class ScriptParty
    {
        public EsdhParty Party { get; }
        public EnumTypeItem PartyType { get; }

        public ScriptParty(EsdhParty party)
        {
            Party = party;
            PartyType = NeutralScriptValueConverters.GetEnumTypeItemFromId(party.DossierPartyTypeId);
        }
    }
}
