/*
 * Declares three static, read-only settings for party property dialogs: a display width defaulting
 * to 440 and two directory names. Each is built with a key, a default, a description and a number,
 * and placed in the Parties group with the client-setting flag.
 */
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.PartyProperties;

public class PartyPropertiesAppSettings
{
    public static readonly DBAppSetting<int> Width = new("PartyPropertiesWidth", 440, "Width for displaying party properties in propeties window, in family relations or as preview",
        35, DBAppSettingGroupEnum.Parties, DBAppSettingFlagEnum.ClientSetting);

    public static readonly DBAppSetting<string> Dir = new("PartyPropertiesDir", "PartyProperties", "Directory to place party dialogs .config files.",
        33, DBAppSettingGroupEnum.Parties, DBAppSettingFlagEnum.ClientSetting);

    /// <summary>
    /// Unlike Dir, this setting is given null as its default value.
    /// </summary>
    public static readonly DBAppSetting<string> SchemaDir = new("PartyPropertiesSchemaDir", null, "Directory to place party dialogs schema definition.",
        33, DBAppSettingGroupEnum.Parties, DBAppSettingFlagEnum.ClientSetting);

}
