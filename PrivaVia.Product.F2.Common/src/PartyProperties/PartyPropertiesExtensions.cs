/*
 * Maps properties-view party types onto party categories.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties;

public static class PartyPropertiesExtensions
{
    /// <summary>
    ///     Converts PartyPropertiesType to PartyCategory
    /// </summary>
    public static PartyCategory ToPartyCategory(this PartyPropertiesType type) =>
        type switch
        {
            PartyPropertiesType.User => PartyCategory.User,
            PartyPropertiesType.Organization => PartyCategory.Unit,
            PartyPropertiesType.AccessGroup => PartyCategory.AccessGroup,
            _ => PartyCategory.External
        };
}
