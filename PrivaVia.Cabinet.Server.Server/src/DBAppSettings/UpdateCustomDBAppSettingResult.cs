/*
 * Carries a single settable string holding a new setting value.
 */
using PrivaVia.DBAppSettings.Args;
using PrivaVia.DBAppSettings.DTOs;

namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
	public class UpdateCustomDBAppSettingResult
	{
		public string NewDBAppSettingValue { get; set; }
	}
}
