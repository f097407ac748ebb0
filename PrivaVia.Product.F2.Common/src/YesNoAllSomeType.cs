using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Generic type for specifying values for a list of items
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum YesNoAllSomeType
    {
        /// <summary>
        /// Some and NotAll differ: Some means at least one, and NotAll excludes the case where
        /// every item matches.
        /// </summary>
        [Description("")]
        DontCare=0,
        Yes,
        No,
        All,
        Some,
        NotAll,
        NoBody
    }
}
