/*
 * Boolean field described by the Check E-mail key; its Value comes from the party's CheckMailBox
 * flag, so the names differ but they hold the same setting.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyCheckEmailFieldDTO : PartyPropertyBoolFieldDTO
{
    public PartyPropertyCheckEmailFieldDTO() => Description = "Check E-mail" + PartyPropertiesUtil.TranslationPostFix;

    public PartyPropertyCheckEmailFieldDTO(EsdhParty party) : this() => LoadValues(party);

    public override void LoadValues(EsdhParty party) => Value = party.CheckMailBox;

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
}
