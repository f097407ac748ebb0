/*
 * Relations between parties, with NONE as 0 and EnumLocalizer attached as the type converter
 * through TypeConverterAttribute.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Party {
    [System.ComponentModel.TypeConverter(typeof(EnumLocalizer))]
    public enum PartyRelationType {
        NONE,
        SPOUSE,
        CHILD,
        FATHER,
        MOTHER,
        SELF,
        UNKNOWN
    }
}
