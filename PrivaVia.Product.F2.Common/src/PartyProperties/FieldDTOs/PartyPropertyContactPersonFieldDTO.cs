/*
 * Text field labelled with the ContactPerson key; its Value is the party's ContactPerson, set on
 * construction from a party and refreshed by each LoadValues call.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyContactPersonFieldDTO : PartyPropertyTextFieldDTO
{
    public PartyPropertyContactPersonFieldDTO() => Label = "ContactPerson" + PartyPropertiesUtil.TranslationPostFix;

    public PartyPropertyContactPersonFieldDTO(EsdhParty party) : this() => LoadValues(party);

    public override void LoadValues(EsdhParty party) => Value = party.ContactPerson;

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
}
