/*
 * Declares a database-backed integer setting for how often SignalR connection-to-session mappings
 * are validated, in seconds, defaulting to 600.
 */
using PrivaVia.DBAppSettings;

namespace PrivaVia.F2.SignalR.Server
{
    public class SignalRAppSettings
    {
        //Express in seconds
        public static readonly DBAppSetting<int> ValidationInterval =
            new DBAppSetting<int>("SignalRValidationInterval", 600,
                "Number in seconds, for how often we validate the sessions mapping connections to sessions.", 33, DBAppSettingGroupEnum.General);
    }
}
