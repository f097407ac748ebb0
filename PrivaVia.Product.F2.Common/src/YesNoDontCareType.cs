using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Generic type to avoid using nullable types in serialiable objects used for search indexes
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum YesNoDontCareType
    {
        /// <summary>
        /// DontCare is 0, so an unset search index field applies no filter.
        /// </summary>
        [Description("")]
        DontCare = 0,
        Yes,
        No
    }
}
