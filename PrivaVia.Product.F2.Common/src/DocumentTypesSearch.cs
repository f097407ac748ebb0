/*
 * Document types for searches, localized through EnumLocalizer; DontCare (-2) has an empty
 * Description, and Undefined is -1.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Document types used when searching.
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum DocumentTypesSearch
    {
        [Description("")]
        DontCare = -2,
        Undefined = -1,
        Inbound = 0,
        Outbound = 1,
        Internal = 2,
    }
}
