using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Generic type to avoid using nullable types in serialiable objects used for search indexes
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum YesNoDontCareUndefinedType
    {
        /// <summary>
        /// Undefined is -1 and lies outside the zero-based sequence, so DontCare still stays the
        /// default.
        /// </summary>
        [Description("")]
        DontCare = 0,
        Yes,
        No,
        Undefined=-1
    }
}
