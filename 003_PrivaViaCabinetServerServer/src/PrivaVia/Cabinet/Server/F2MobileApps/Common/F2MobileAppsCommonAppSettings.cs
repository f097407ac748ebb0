using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.F2MobileApps.Common
{
	/// <summary>
	/// This class provides access to application settings for F2MobileAppsCommonModule.
	/// </summary>
	public static class F2MobileAppsCommonAppSettings
	{
		/// <summary>
		/// Global application setting that determines if MSAL is required on the desktops.
		/// Managed by Innovation administrator rights.
		/// </summary>
		public static readonly DBAppSetting<bool> F2MobileAppsRequireMSALLogin = DBAppSettingsService.Create<bool>() // The third flag must be false for all settings set to be overridden by having an Innovation Admin "Save and Apply" a value to the setting
		  .Bind(setName: "F2MobileAppsCommon", name: "RequireMSALLogin", defaultValue: false, flagsAsInt: 0);
	}
}
