/*
 * Exposes one string application setting, keyed "InfoFields.Debug.TheOnlyFileToCompile", as a
 * shared static read-only field.
 */
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.InfoFieldsParsing
{
    public static class InfoFieldsAppSettings
    {
        public static readonly AppSetting<string> TheOnlyFileToCompile = new AppSetting<string>("InfoFields.Debug.TheOnlyFileToCompile");
    }
}
