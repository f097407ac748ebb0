/*
 * Declares one database-backed setting, defaulting to 60 seconds, for how often a SignalR client
 * retries its connection to the server after losing it.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using PushService.Common;

namespace PrivaVia.Cabinet.Server.Server.PushNotifications
{
    public static class PushAppSettings
    {
        public static DBAppSetting<int> SignalRClientReconnectInterval = new DBAppSetting<int>("SignalRClientReconnectInterval", 60, "Determines, in seconds, how often the client will try to reconenct to the server, when it loses its connection", 33, DBAppSettingGroupEnum.SignalR, DBAppSettingFlagEnum.Empty, false, null, AppSetting.TrimSetting.EnableTrim, false, false, true); 
    }
}
