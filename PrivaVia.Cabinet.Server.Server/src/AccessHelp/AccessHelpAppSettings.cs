using PrivaVia.Database;
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.AccessHelp
{
	/// <summary>
	/// Database-backed security settings for access help.
	/// </summary>
	public static class AccessHelpAppSettings
	{
		/// <summary>
		/// If true, access help for units is enabled, meaning users and automated services must consider what should happen when a unit is added to a dossier or a dossier is sent to a unit that isn't part of the access restriction. If false, the access help will not consider units.
		/// </summary>
		public static readonly DBAppSetting<bool> AccessHelpForUnitsEnabled = new DBAppSetting<bool>(
			"AccessHelpForUnitsEnabled",
			false,
			"If true, access help for units is enabled, meaning users and automated services must consider what should happen when a unit is added to a dossier or a dossier is sent to a unit that isn't part of the access restriction. If false, the access help will not consider units.",
			34,
			DBAppSettingGroupEnum.SecurityGroups,
			DBAppSettingFlagEnum.EnableSetAll);
	}
}
