/*
 * Boolean field showing whether a party is restricted to a unit, carrying the unit's id and name
 * for display.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyAccessRestrictedToUnitFieldDTO : PartyPropertyBoolFieldDTO
{
    public string UnitName { get; set; }
    public int? UnitId { get; set; }

    public PartyPropertyAccessRestrictedToUnitFieldDTO() =>
        Description = "Limited access" + PartyPropertiesUtil.TranslationPostFix;

    public PartyPropertyAccessRestrictedToUnitFieldDTO(EsdhParty party) : this() => LoadValues(party);

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);

    /// <summary>
    ///     Loads the access restricted values into the field
    /// </summary>
    /// <param name="party">Party to load data from</param>
    public override void LoadValues(EsdhParty party)
    {
        // Value is true exactly when a unit id exists, e.g. id 7 gives true and UnitId 7. The name
        // is copied regardless, and every reload refreshes all three.
        Value = party.AccessRestrictedToUnitId.HasValue;
        UnitId = party.AccessRestrictedToUnitId;
        UnitName = party.AccessRestrictedToUnitName;
    }
}
