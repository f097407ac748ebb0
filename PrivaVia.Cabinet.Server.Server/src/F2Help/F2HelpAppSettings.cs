/*
 * Declares the database-backed, cached setting that holds the F2 Help main page URL template. Its
 * {0} is filled with the language and its {1} with the version. Surrounding whitespace is trimmed,
 * and the setting is changed under the F2Setter privilege.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;


namespace PrivaVia.Cabinet.Server.Server.F2Help
{
    public static class F2HelpAppSettings
    {

        public static readonly DBAppSetting<string> F2HelpMainPageUrl = new DBAppSetting<string>(
            appSettingKey: "F2HelpMainPageUrl",
            defaultValue: @"https://help.docs.example/{0}/help/{1}/",
            description: "Url to the page to be shown when opening the F2 Help window using the button on the F2Help tab. '{0}' and '{1}' are merge fields for language and version respectively.",
            privileges: DBAppSettingPrivileges.F2Setter,
            groups: DBAppSettingGroupEnum.F2Help,
            flags: DBAppSettingFlagEnum.Cached,
            trim: AppSetting.TrimSetting.EnableTrim);
    }
}
