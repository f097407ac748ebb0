/*
 * Two thin adapters over the settings layer. DBAppSettingsServer reads single settings through a
 * new DBAppSettingsAccessService on each call. DBAppSettingsServerService forwards list, log and
 * mass-update requests to one DBAppSettingsService, which it creates lazily and keeps for its own
 * lifetime.
 */
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.DBAppSettings.Args;
using PrivaVia.DBAppSettings.DTOs;

namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
	public class DBAppSettingsServer : IDBAppSettingsWrapper
	{
		public DBAppSettingLight GetDBAppSetting( string appSettingKey, string targetKey )
		{
			var dbAppSetting = new DBAppSettingsAccessService().GetNullableDBAppSettingItem( appSettingKey, targetKey );
			// A missing setting yields null, not an empty light object, so callers must check for
			// null.
			if ( dbAppSetting == null )
				return null;
			return new DBAppSettingLight {
				Name = dbAppSetting.Name,
				TargetKey = dbAppSetting.TargetKey,
				Value = dbAppSetting.Value
			};
		}

		public string GetDBAppSettingValue( string name, string targetKey )
		{
			return new DBAppSettingsAccessService().GetDBAppSettingValue( name, targetKey );
		}
	}

	public class DBAppSettingsServerService : IDBAppSettingsServiceWrapper
	{
        private DBAppSettingsService _dbAppSettingsService;
        /// <summary>
        /// Created on first use and reused after that, so the user that the service resolves on its
        /// first request stays fixed for this wrapper.
        /// </summary>
        private DBAppSettingsService DBAppSettingsService
        {
            get
            {
                if (_dbAppSettingsService == null)
                    _dbAppSettingsService = new DBAppSettingsService();
                return _dbAppSettingsService;
            }
        }

		public DBAppSettingLogDTO GetDBAppSettingLog( GetDBAppSettingLogArgs args )
		{
			return DBAppSettingsService.GetDBAppSettingLog( args );
		}

		public DBAppSettingsDTO GetDBAppSettings()
		{
			return DBAppSettingsService.GetDBAppSettings();
		}

		/// <summary>
		/// Uses the default skipLockAndPrivilegeCheck of false, so the editor-lock check and the
		/// per-setting privilege checks both run.
		/// </summary>
		public DBAppSettingsDTO UpdateDBAppSettings( MassUpdateDBAppSettingArgs args )
		{
			return DBAppSettingsService.UpdateDBAppSettings( args );
		}
    }
}
