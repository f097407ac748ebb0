/*
 * Postal service levels with explicit values 1, 2 and 4; no member is 0, so default(PostalType)
 * names none of them.
 */
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.OutputManager {
    public enum PostalType {
        [Description("Prioritaire")]
        Prioritaire = 1,
        [Description("Economique")]
        Economique = 2,
        [Description("Registered")]
        Registered = 4
    }
}
