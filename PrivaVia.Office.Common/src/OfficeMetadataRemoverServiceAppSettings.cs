/*
 * Holds the database-backed setting for the retry schedule of office metadata cleaning, with a
 * doubling default that can be overridden by a comma separated list of seconds.
 */
using PrivaVia.DBAppSettings;
using System;

namespace PrivaVia.Office.Common;

public static class OfficeMetadataRemoverServiceAppSettings
{
    /// <summary>
    /// The default doubles each wait from 1 to 1024 seconds, giving eleven waits and so up to
    /// twelve attempts counting the automatic first, with 2047 seconds of waiting in total.
    /// </summary>
    public static DBAppSetting<TimeSpan[]> OfficeMetadataRemoverServiceRetrySchedule = new DBAppSetting<TimeSpan[]>(nameof(OfficeMetadataRemoverServiceRetrySchedule), new TimeSpan[]
        {
            TimeSpan.FromSeconds(1),
            TimeSpan.FromSeconds(2),
            TimeSpan.FromSeconds(4),
            TimeSpan.FromSeconds(8),
            TimeSpan.FromSeconds(16),
            TimeSpan.FromSeconds(32),
            TimeSpan.FromSeconds(64),
            TimeSpan.FromSeconds(128),
            TimeSpan.FromSeconds(256),
            TimeSpan.FromSeconds(512),
            TimeSpan.FromSeconds(1024)
        }, "Number of and waiting period (in seconds) between cleaning attempts. Specified as comma separated list, e.g. \"5,10,60\" specifies up to 4 checks (first is automatic), waiting for 5 seconds, 10 seconds, and 1 minute before each additional attempt.", 35, DBAppSettingGroupEnum.Office);

}
