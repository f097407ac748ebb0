/*
 * Kinds of party properties view; only External carries a Description, giving it a spaced label.
 */
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.PartyProperties {
    public enum PartyPropertiesType {
        User,
        Organization,
        [Description("External party")]
        External,
        AccessGroup,
        CPR,
        Company,
        Private
    }
}
