/*
 * Declares calls that read all settings, apply a batch update that returns settings, and read a
 * setting's log.
 */
using PrivaVia.DBAppSettings.Args;
using PrivaVia.DBAppSettings.DTOs;

namespace PrivaVia.DBAppSettings
{
	public interface IDBAppSettingsServiceWrapper
	{
        DBAppSettingsDTO GetDBAppSettings();
        DBAppSettingsDTO UpdateDBAppSettings(MassUpdateDBAppSettingArgs args);
        DBAppSettingLogDTO GetDBAppSettingLog(GetDBAppSettingLogArgs args);
	}
}
