/*
 * Where a flag is set, personal (0) or unit (1), localized through EnumLocalizer.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Flag locations.
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum FlagLocations
    {
        Personal = 0,
        Unit = 1,
    }
}
