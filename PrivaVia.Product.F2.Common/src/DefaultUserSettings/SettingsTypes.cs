/*
 * Categories of user settings with fixed numeric values 0 to 3, localized through EnumLocalizer.
 */
using PrivaVia.Utility;
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings
{
	[TypeConverter(typeof(EnumLocalizer))]
	public enum SettingsTypes
	{
		UserSetups = 0,
		ColumnSettings = 1,
		ListSettings = 2,
		RibbonSettings = 3,
	}
}
