/*
 * Declares two localization settings. The first is a plain app setting, empty by default, naming
 * the directory that the extract file paths are built from. The second is a database-stored
 * environment setting, None by default, that picks how the client handles texts missing from the
 * dictionary.
 */
using PrivaVia.Cabinet.Server.Localization;
using PrivaVia.Localization;
using PrivaVia.Product.F2.Common.Localization;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;


namespace PrivaVia.Cabinet.Server.Server.Localization
{
	public static class LocalizationAppSettings
	{
		/// <summary>
		/// With the empty default, LocalizationSettings yields bare file names, so the extract
		/// files end up directly in the application base directory once LocalizationHandler
		/// combines the two.
		/// </summary>
		public static readonly AppSetting<string> LocalizeFileDir = new AppSetting<string>(
			"LocalizeFileDir",
			"");

		public static readonly DBAppSetting<UnlocalizedTextBehaviourType> UnlocalizedTextBehaviour = new DBAppSetting<UnlocalizedTextBehaviourType>(
			//BEGIN TRANSLATION
			description: @"Determines the behaviour if a text was missing from the localization dictionary.

Choose between:
- None: The client doesn't inform the server of the missing text, and no warning is shown to the user. This is the default behaviour.
- InformServer: The client sends the missing text to the server.
- InformServerAndShowWarning: The client sends the missing text to the server, and shows a warning to the user.
",
			//END TRANSLATION
			defaultValue: UnlocalizedTextBehaviourType.None,
			appSettingKey: "UnlocalizedTextBehaviour",
			group: DBAppSettingGroupEnum.Localization,
			privilege: 35,
			flag: DBAppSettingFlagEnum.EnvironmentSetting);
	}
}
