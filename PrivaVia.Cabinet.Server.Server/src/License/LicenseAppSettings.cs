/*
 * Declares two database-backed settings for the license-check emails, a list of recipients and a
 * sender. Both are registered with the PrivaViaSetter privilege under the AdXmlImporter group.
 */
using PrivaVia.Database;
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.License
{
    public static class LicenseAppSettings
    {
        /// <summary>
        /// Null by default. Several recipients are given as a comma-separated list.
        /// </summary>
        public static readonly DBAppSetting<string[]> LicenseCheckMailReceiver = new DBAppSetting<string[]>("LicenseCheckMailReceiver", (string[])null, "Recipient of the emails sent by AdXmlImporter when the number of F2 users exceeds the number allowed by the license-file. Multiple receivers can be specified - use comma as a separator.", DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.AdXmlImporter);
        /// <summary>
        /// Unlike the receiver setting, this is typed as a single string rather than an array, so
        /// it holds one sender and is not split on commas. It also starts as null.
        /// </summary>
        public static readonly DBAppSetting<string> LicenseCheckMailSender = new DBAppSetting<string>("LicenseCheckMailSender", (string)null, "Sender of the emails sent by AdXmlImporter when the number of F2 users exceeds the number allowed by the license-file.", DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.AdXmlImporter);
        
    }
}
