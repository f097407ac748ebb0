/*
 * Wraps a list of setting DTOs, which starts empty and so is not null after construction.
 */
using System.Collections.Generic;

namespace PrivaVia.DBAppSettings.DTOs
{
	public class DBAppSettingsDTO
	{
		public List<DBAppSettingDTO> DBAppSettings { get; set; }
        public DBAppSettingsDTO()
        {
            DBAppSettings = new List<DBAppSettingDTO>();
        }
    }
}
