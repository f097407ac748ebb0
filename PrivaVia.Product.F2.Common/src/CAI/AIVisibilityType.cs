 /*
  * Visibility of an AI item: Visible 0, AdminOnly 1, Hidden 2. Each Description key ends in
  * #AIVisibilityType and is localized through EnumLocalizer.
  */
 using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CAI
{
    [TypeConverter(typeof(EnumLocalizer))]
    public enum AIVisibilityType
    {
        [Description("Visible#AIVisibilityType")]
        Visible = 0,

        [Description("AdminOnly#AIVisibilityType")]
        AdminOnly = 1,

        [Description("Hidden#AIVisibilityType")]
        Hidden = 2,
    }
}
