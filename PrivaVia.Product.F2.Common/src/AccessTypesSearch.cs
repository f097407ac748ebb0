/*
 * Access types for searches, localized through EnumLocalizer; DontCare (-2) carries an empty
 * Description, and Undefined is -1.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Access types used when searching.
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum AccessTypesSearch
    {
        [Description("")]
        DontCare = -2,
        Undefined = -1,
        Involved = 0,
        Unit = 1,
        All = 2,
    }
}
