/*
 * Declares quick-mail settings, each built with a key, a default value, a description, a privilege
 * level and one or more groups.
 */
using System.Collections.Generic;
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.QuickMail
{
    /// <summary>
    /// Every member is a static readonly field, so each setting object is created once and the same
    /// instance is shared by all code that reads it.
    /// </summary>
    public class QuickMailAppSettings
    {
        /// <summary>
        /// Defaults to false, so quick mail is enabled unless this is turned on.
        /// </summary>
        public static readonly DBAppSetting<bool> QMailDisabled = new DBAppSetting<bool>("QMailDisabled",
            false, "Determines whether the possibility to create simple e-mails is possible or not",
            (int)DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.SimpleMail, DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// Defaults to true and, unlike QMailDisabled and SendFeedbackEmailAddress, passes no flag
        /// argument. Its description limits the effect to systems where case help is set by default
        /// when dossiers are created.
        /// </summary>
        public static readonly DBAppSetting<bool> SimpleMailEnableCaseHelpAfterSaveOrSend = new DBAppSetting<bool>("SimpleMailEnableCaseHelpAfterSaveOrSend", true, "Determines whether we set the check mark in case help on saved or sent dossiers, it is only activated when that is the default behavior in the system, when creating dossiers.", (int)DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.SimpleMail);
        /// <summary>
        /// Defaults to true, so sent dossiers get status closed unless the setting is turned off.
        /// Like the setting above, it passes no flag argument.
        /// </summary>
        public static readonly DBAppSetting<bool> SimpleMailSetStatusClosedAfterSend = new DBAppSetting<bool>("SimpleMailSetStatusClosedAfterSend", true, "Determines whether we set status: closed on sent dossiers", (int)DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.SimpleMail);
        /// <summary>
        /// An empty value hides the feedback button. The setting is listed under both the top-menu
        /// and quick-mail categories.
        /// </summary>
        public static readonly DBAppSetting<string> SendFeedbackEmailAddress = new DBAppSetting<string>(
            "SendFeedbackEmailAddress", "ux@vendor.example", "The e-mail address that user feedback from the 'Send feedback' dialog is sent to. If empty, the 'Send feedback' button will not appear in F2.",
            (int)DBAppSettingPrivileges.F2Setter, new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.General, DBAppSettingGroupEnum.SimpleMail },
            DBAppSettingFlagEnum.ClientSetting);
    }
}
