/*
 * Text field labelled with the Address1 key plus the party-properties suffix; it copies the
 * party's Address1 into Value when built from a party or reloaded.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyAddress1FieldDTO : PartyPropertyTextFieldDTO
{
    public PartyPropertyAddress1FieldDTO() => Label = "Address1" + PartyPropertiesUtil.TranslationPostFix;

    public PartyPropertyAddress1FieldDTO(EsdhParty party) : this() => LoadValues(party);

    public override void LoadValues(EsdhParty party) => Value = party.Address1;

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
}
