/*
 * Text field labelled with the Address2 key plus the party-properties suffix; it copies the
 * party's Address2 into Value on construction from a party and on each reload.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyAddress2FieldDTO : PartyPropertyTextFieldDTO
{
    public PartyPropertyAddress2FieldDTO() => Label = "Address2" + PartyPropertiesUtil.TranslationPostFix;

    public PartyPropertyAddress2FieldDTO(EsdhParty party) : this() => LoadValues(party);

    public override void LoadValues(EsdhParty party) => Value = party.Address2;

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
}
