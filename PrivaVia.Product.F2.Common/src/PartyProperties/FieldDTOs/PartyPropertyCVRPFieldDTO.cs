/*
 * Text field labelled with the CVR P key; its Value is the party's CVR_P, copied on construction
 * from a party and on each reload.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyCVRPFieldDTO : PartyPropertyTextFieldDTO
{
    public PartyPropertyCVRPFieldDTO() => Label = "CVR P" + PartyPropertiesUtil.TranslationPostFix;

    public PartyPropertyCVRPFieldDTO(EsdhParty party) : this() => LoadValues(party);

    public override void LoadValues(EsdhParty party) => Value = party.CVR_P;

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
}
