/*
 * Text field labelled with the CountryCode key; it copies the party's CountryCode into Value on
 * construction from a party and on every reload.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyCountryCodeFieldDTO : PartyPropertyTextFieldDTO
{
    public PartyPropertyCountryCodeFieldDTO() => Label = "CountryCode" + PartyPropertiesUtil.TranslationPostFix;

    public PartyPropertyCountryCodeFieldDTO(EsdhParty party) : this() => LoadValues(party);

    public override void LoadValues(EsdhParty party) => Value = party.CountryCode;

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
}
