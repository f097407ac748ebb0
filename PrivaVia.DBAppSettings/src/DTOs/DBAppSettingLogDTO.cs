/*
 * Wraps a list of setting log entries, which may be null.
 */
using System.Collections.Generic;

namespace PrivaVia.DBAppSettings.DTOs
{
    public class DBAppSettingLogDTO
    {
        public List<DBAppSettingLogEntryDTO>? DBAppSettingLog { get; set; }
    }
}
