/*
 * Text field labelled with the City key; it copies the party's City into Value when constructed
 * from a party and whenever LoadValues runs.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyCityFieldDTO : PartyPropertyTextFieldDTO
{
    public PartyPropertyCityFieldDTO() => Label = "City" + PartyPropertiesUtil.TranslationPostFix;

    public PartyPropertyCityFieldDTO(EsdhParty party) : this() => LoadValues(party);

    public override void LoadValues(EsdhParty party) => Value = party.City;

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
}
