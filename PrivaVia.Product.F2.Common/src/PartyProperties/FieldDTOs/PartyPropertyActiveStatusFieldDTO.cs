/*
 * Read-only text field showing a party's active state as a translated word.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyActiveStatusFieldDTO : PartyPropertyReadOnlyTextFieldDTO
{
    public PartyPropertyActiveStatusFieldDTO() => Label = "Status:" + PartyPropertiesUtil.TranslationPostFix;

    public PartyPropertyActiveStatusFieldDTO(EsdhParty party) : this() => LoadValues(party);

    /// <summary>
    /// Translates while loading, through the localizer delegate inherited from the field base, so
    /// Value holds display text rather than a flag.
    /// </summary>
    public override void LoadValues(EsdhParty party) => Value = party.PartyActive
        ? _("Active")
        : _("Deactivated#singular");

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
}
