using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Type of address based on CPR number or CVR number
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum PartyCategory
    {
        /// <summary>
        /// The values are explicit and persisted, so new categories must take new numbers.
        /// </summary>
        External = 0,
        Private = 1,
        Team = 2,
        DistributionList = 3,
        Unit = 4,
        User = 5,
        AccessGroup = 6
    }
}
