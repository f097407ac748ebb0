/*
 * Party types for distribution list criteria, numbered 0 to 4, each with a plain English
 * Description and no EnumLocalizer converter attached.
 */
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Party type of a distribution list criteria.
    /// </summary>
    public enum DistributionListCriteriaInfoPartyType
    {
        [Description("User")]
        User = 0,
        [Description("Organization")]
        Organization = 1,
        [Description("Private")]
        Private = 2,
        [Description("External")]
        External = 3,
        [Description("Distribution list")]
        DistributionList = 4,
    }
}
