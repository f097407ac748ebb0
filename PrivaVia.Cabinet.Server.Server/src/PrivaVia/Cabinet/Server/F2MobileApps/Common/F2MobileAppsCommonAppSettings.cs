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
		public static readonly DBAppSetting<bool> F2MobileAppsRequireMSALLogin = new DBAppSetting<bool>("F2MobileAppsCommon.RequireMSALLogin", false,
			"Determines if MSAL login is required on the desktops.", (int)DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.F2MobileApps);
	}
}
