using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Types of status queries in case/dossier list search
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum StatusTypesSearch
    {
        /// <summary>
        /// DontCare is -1, so the zero default filters on InProgress rather than leaving the status
        /// unfiltered.
        /// </summary>
        [Description("")]
        DontCare = -1,
        InProgress = 0,
        Closed = 1
    }
}
