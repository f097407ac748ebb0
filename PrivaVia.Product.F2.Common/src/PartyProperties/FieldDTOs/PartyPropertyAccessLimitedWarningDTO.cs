/*
 * Warning field for a party restricted to one unit, holding the unit name and whether any
 * restriction exists, plus a message template for display.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyAccessLimitedWarningDTO : PartyPropertyWarningDTO
{
    public bool HasLimitedAccess { get; set; }
    public string UnitName { get; set; }

    public PartyPropertyAccessLimitedWarningDTO() { }

    public PartyPropertyAccessLimitedWarningDTO(string unitName) => UnitName = unitName;

    /// <summary>
    /// The unit name is read once here; LoadValues later refreshes only HasLimitedAccess, so
    /// reloading with another party keeps the first unit name.
    /// </summary>
    public PartyPropertyAccessLimitedWarningDTO(EsdhParty party) : this(party.AccessRestrictedToUnitName) => LoadValues(party);

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);

    /// <summary>
    ///     Loads the party values into the field
    /// </summary>
    /// <param name="party">Party to load data from</param>
    public override void LoadValues(EsdhParty party) => HasLimitedAccess = party.AccessRestrictedToUnitId.HasValue;

    /// <summary>
    /// Returns a template with a {0} placeholder and the unit name separately, leaving the
    /// formatting and any translation to the caller.
    /// </summary>
    public static (string Message, string UnitName) GetMessage(string unitName) =>
        ("This party is access restricted to within the unit: {0}", unitName);
}
