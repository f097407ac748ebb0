/*
 * Declares the shared application settings, each read by key with the default given here when
 * unset, and all six declared with trimming enabled.
 */
using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common
{
    public static class CommonAppSettings
    {
        public static readonly AppSetting<int> MaxUploadSize = new AppSetting<int>("MaxUploadSize", 250000, trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> ValidFileExtensions = new AppSetting<string>("ValidFileExtensions", "", trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// Unlike the readonly settings, this field and MaxPropertyValueLength can be reassigned at
        /// runtime.
        /// </summary>
        public static AppSetting<bool> FireAndForget = new AppSetting<bool>("FireAndForget", true, trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// No default is given for this one.
        /// </summary>
        public static readonly AppSetting<string> ResourceDir = new AppSetting<string>("ResourceDir", trim: AppSetting.TrimSetting.EnableTrim);
        public static AppSetting<int> MaxPropertyValueLength = new AppSetting<int>("MaxPropertyValueLength", 20000, trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> DefaultPhoneCountryCode = new AppSetting<string>("DefaultPhoneCountryCode", (string)null, trim: AppSetting.TrimSetting.EnableTrim);
    }
}
