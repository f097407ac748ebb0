/*
 * Declares the database-backed settings for case templates: the directory for template .config
 * files, the directory for the schema definition, and a visibility switch. The two directory
 * settings carry the RequiresRestart flag, so a change to them takes effect only after a restart.
 * Dir defaults to "CaseTemplates" and SchemaDir defaults to null.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates;

public class CaseTemplatesAppSettings
{
    public static readonly DBAppSetting<string> Dir = 
        new DBAppSetting<string>("CaseTemplatesDir", "CaseTemplates", "Directory to place case template .config files.",
            33, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.RequiresRestart, false, null,
            AppSetting.TrimSetting.EnableTrim, false, false, true);
    
    public static readonly DBAppSetting<string> SchemaDir = 
        new DBAppSetting<string>("CaseTemplatesSchemaDir", null, "Directory to place case templates schema definition.",
            33, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.RequiresRestart, false, null,
            AppSetting.TrimSetting.EnableTrim, false, false, true);

    /// <summary>
    /// Defaults to false; unlike the directory settings it uses the Empty flag rather than
    /// RequiresRestart.
    /// </summary>
    public static readonly DBAppSetting<bool> HideCaseTemplatesIfUserIsNotPartOfOneOrMoreSecurityGroups =
        new DBAppSetting<bool>("HideCaseTemplatesIfUserIsNotPartOfOneOrMoreSecurityGroups", false,
            "Determines whether certain case templates are visible to the user.\n\n" +
            "True: Case templates that contain security groups in the access restriction which the user does not have access to, will not be shown.\n" +
            "False: Case templates are shown as long as the user has access to one of the access retrictions.",
            35, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty, false, null,
            AppSetting.TrimSetting.EnableTrim, false, false, true);
}
