/*
 * Declares two database-backed boolean settings that control whether time zone offsets are stored
 * with task guide date values and whether they are removed when those values are loaded.
 */
using System;
using System.Linq;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
	public static class ExtensionsAppSettings
	{
		/// <summary>
		/// The setting key is built with nameof, giving "Extensions.StoreTimezoneOffsetWithDates",
		/// so renaming the field changes the key.
		/// </summary>
		public static readonly DBAppSetting<bool> StoreTimezoneOffsetWithDates =
			new DBAppSetting<bool>("Extensions." + nameof(StoreTimezoneOffsetWithDates), true,
				"Enable/disable storing of time zone offset together with task guide date values.",
				34, DBAppSettingGroupEnum.Debug, DBAppSettingFlagEnum.Empty, false, null,
				AppSetting.TrimSetting.EnableTrim, false, false, true);

		public static readonly DBAppSetting<bool> RemoveTimezoneOffsetWhenLoadingDates =
			new DBAppSetting<bool>("Extensions." + nameof(RemoveTimezoneOffsetWhenLoadingDates), true,
				"Remove time zone offset for guide date values when they are loaded from database",
				34, DBAppSettingGroupEnum.Debug, DBAppSettingFlagEnum.Empty, false, null,
				AppSetting.TrimSetting.EnableTrim, false, false, true);
	}
}
