/*
 * Free text field tagged by Key whose label and value are set by its creator, since LoadValues
 * reads nothing from the party.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyCustomFieldDTO : PartyPropertyTextFieldDTO
{
    public string Key { get; set; }

    public override void LoadValues(EsdhParty party)
    {
    }

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
}
