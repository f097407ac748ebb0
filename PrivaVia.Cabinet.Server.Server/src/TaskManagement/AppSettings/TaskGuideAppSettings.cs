using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;
using System;
using System.Threading.Tasks;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.AppSettings
{
    /// <summary>
    /// Contains appsettings used by TaskParsing.
    /// </summary>
    public static class TaskGuideParsingAppSettings
    {
        /// <summary>
        /// An AppSetting (tbl_AppSettings) for determining what layoutversion newly created TaskGuids should have if specified in the guidedefinition.
        /// </summary>
        public static readonly DBAppSetting<LayoutVersionEnum> DefaultTaskGuideLayoutVersion = new DBAppSetting<LayoutVersionEnum>(
                            nameof(DefaultTaskGuideLayoutVersion),
                            LayoutVersionEnum.V2,
                            "This setting determines which layout version newly instantiated task guides should have, if this is specificed in the guide definition.",
                            new PrivilegeList { DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingPrivileges.PrivaViaInstaller },
                            DBAppSettingGroupEnum.TaskManagement);

        /// <summary>
        /// An AppSetting (tbl_AppSettings) for determining whether to throw a missing localization exception during task guide parsing if a text is missing a localization.
        /// 
        /// False corresponds to just log warning, true corresponds to throw exception.
        /// </summary>
        public static readonly DBAppSetting<bool> ShouldThrowOnMissingLocalization = new DBAppSetting<bool>(
            "TaskGuideShouldThrowOnMissingLocalization",
            false,
            "This setting determines if the task guide should fail parsing, if a text will be localized, but no localization exists.",
            new PrivilegeList { DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingPrivileges.PrivaViaInstaller },
            DBAppSettingGroupEnum.TaskManagement);

        /// <summary>
        /// An AppSetting (tbl_AppSettings) for determining whether to use transactional task execution (Execute/ExecuteAction/Complete).
        /// 
        /// False corresponds to committing as many changes as possible, true corresponds to rolling back all changes if exceptions are thrown.
        /// </summary>
        public static readonly DBAppSetting<bool> DefaultTransactionalTaskExecution = new DBAppSetting<bool>(
            nameof(DefaultTransactionalTaskExecution),
            false,
            "This setting determines if task operations like Execute/ExecuteAction/Complete should roll back all changes in case of error.\r\n" +
            "Value 'false' corresponds to original behavior to commit as many changes as possible.\r\n"+
            "Value 'true' corresponds to new feature where the operation is committed in case of no errors, or otherwise the entire operation is rolled back and nothing is committed.",
            new PrivilegeList { DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingPrivileges.PrivaViaInstaller },
            DBAppSettingGroupEnum.TaskManagement);

        /// <summary>
        /// An AppSetting (tbl_AppSettings) for determining which text renderering engine is used to render texts in task guides.
        /// 
        /// This setting is only used when initializing new task guides, customized task guides already determine which engine to use themselves.
        /// </summary>
        public static readonly DBAppSetting<TextRenderingEngine> DefaultTextRenderingEngine = new DBAppSetting<TextRenderingEngine>(
            nameof(DefaultTextRenderingEngine),
            TextRenderingEngine.BasicText,
            "This setting determines the which rendering engine is used to show text elements in task guides.\r\n"+
            "Value 'BasicText' means plain text is shown.\r\n" +
            "Value 'MarkDown' means text is rendered as markdown." ,
             new PrivilegeList { DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingPrivileges.PrivaViaInstaller },
             DBAppSettingGroupEnum.TaskManagement);
    }

    /// <summary>
    /// The first constructor argument is the setting name. WeekNumberCulture takes it from nameof,
    /// so renaming the field renames the setting. DisableIdentifierValidationAppSetting uses a
    /// literal name that differs from its field name, so that field can be renamed without this
    /// effect.
    /// </summary>
    public static class ValidationAppSettings
    {
        /// <summary>
        /// An AppSetting (tbl_AppSettings) for determining whether to disable identifier validation.
        /// </summary>
        public static readonly DBAppSetting<bool> DisableIdentifierValidationAppSetting = new DBAppSetting<bool>(
                            "DisableIdentifierValidation",
                            false,
                            "Disables validation of identifiers in task guides." + Environment.NewLine +
                            "This option should only be used in case of incompatibility with older task guides." + Environment.NewLine +
                            "If validation is disabled errors may first be encountered during the usage of the task guides, rather than during parsing.",
                            35,
                            DBAppSettingGroupEnum.TaskManagement);

        /// <summary>
        /// An AppSetting (tbl_AppSettings) for determining set culture for the method 'WeekOfYear'
        /// 
        /// The validation method 'WeekOfYear()' uses this setting to set thr correct culture, for denmark this must be set to 'da-DK', because of the different way to count weeks in different cultures
        ///  
        /// </summary>
        public static readonly DBAppSetting<string> WeekNumberCulture = new DBAppSetting<string>(
                            nameof(WeekNumberCulture),
                            "da-DK",
                            "Determines the culture used in Task Guides for the method 'WeekOfYear()'. This is independet of the language of the user",
                            35,
                            DBAppSettingGroupEnum.TaskManagement);
    }
}
