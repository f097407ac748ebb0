/*
 * Declares the cached database setting that gates queue supervision. Its default is false, and
 * QueueSupervisionService rejects every request while it is off.
 */
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.QueueSupervision
{
    public class QueueSupervisionAppSettings
    {
        #region Appsetting QueueSupervisionIsEnabled
        public static readonly DBAppSetting<bool> QueueSupervisionIsEnabled =
        new DBAppSetting<bool>(
            "QueueSupervisionIsEnabled",
            false,
            "Determines whether users with the right privilege can access the queue supervision dialog.",
            34,
            DBAppSettingGroupEnum.Mail,
            DBAppSettingFlagEnum.Cached
        );
        #endregion
    }
}
