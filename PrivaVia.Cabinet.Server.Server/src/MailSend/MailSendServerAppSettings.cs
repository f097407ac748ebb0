using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using System;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.MailSend
{
    /// <summary>
    /// Mail limits and secure mail options stored as database app settings; every value has its
    /// trailing whitespace trimmed.
    /// </summary>
    public class MailSendServerAppSettings
    {
        /// <summary>
        /// The actual maximum mail size limit when sending mails that is used by the server (in MB)
        /// </summary>
        public static readonly DBAppSetting<Int32> MaxMailSizeUsedByServerInMB = new DBAppSetting<Int32>("MaxMailSizeUsedByServerInMB", -1, "The actual maximum mail size limit when sending mails that is used by the server (in MB)", privilege: (int)DBAppSettingPrivileges.PrivaViaSetter, group: DBAppSettingGroupEnum.Mail, trim: AppSetting.TrimSetting.EnableTrim);

        /// <summary>
        /// The maximum mail size limit when sending mails that is shown to the users (in MB)
        /// </summary>
        public static readonly DBAppSetting<Int32> MaxMailSizeShownToUsersInMB = new DBAppSetting<Int32>("MaxMailSizeShownToUsersInMB", -1, "The maximum mail size limit when sending mails that is shown to the users (in MB)", privilege: (int)DBAppSettingPrivileges.PrivaViaSetter, group: DBAppSettingGroupEnum.Mail, trim: AppSetting.TrimSetting.EnableTrim);

        /// <summary>
        /// Limits the number of allowed mail recipients when sending mails
        /// </summary>
        public static readonly DBAppSetting<Int32> MaxMailRecipients = new DBAppSetting<Int32>("MaxMailRecipients", -1, "Limits the number of allowed mail recipients when sending mails", privilege: (int)DBAppSettingPrivileges.PrivaViaSetter, group: DBAppSettingGroupEnum.Mail, trim: AppSetting.TrimSetting.EnableTrim);

        /// <summary>
        /// Include mail body as plain text when sending mails
        /// </summary>
        public static readonly DBAppSetting<Boolean> IncludeBodyAsPlainTextInMails = new DBAppSetting<Boolean>("IncludeBodyAsPlainTextInMails", false, "Include mail body as plain text when sending mails", privilege: (int)DBAppSettingPrivileges.PrivaViaSetter, group: DBAppSettingGroupEnum.Mail, trim: AppSetting.TrimSetting.EnableTrim);

        /// <summary>
        /// When sending "secure email" we use one of two methods.
        /// This setting is for method 1: Add a tag to the subject field
        ///   1a: sendSecureSubjectTag = "<SMIME.SIGN>" - digitally sign
        ///   1b: sendSecureSubjectTag = "<SMIME.SIGN.ENCRYPT>" - digitally sign and encrypt
        /// </summary>
        public static readonly DBAppSetting<String> SendSecureSubjectTag = new DBAppSetting<String>("SendSecureSubjectTag", null, "When sending \"secure email\" we use one of two methods.\r\nThis setting is for method 1: Add a tag to the subject field\r\n  1a: sendSecureSubjectTag = \"<SMIME.SIGN>\" - digitally sign\r\n  1b: sendSecureSubjectTag = \"<SMIME.SIGN.ENCRYPT>\" - digitally sign and encrypt", privilege: (int)DBAppSettingPrivileges.PrivaViaSetter, group: DBAppSettingGroupEnum.Mail, trim: AppSetting.TrimSetting.EnableTrim);

        /// <summary>
        /// When sending "secure email" we use one of two methods.
        /// This setting is for method 2: Send to this address and hope it handles the signing and crypting 
        /// (include XML-file with original recipients)
        /// 
        /// Also set SendSecureCertificateName.
        /// </summary>
        public static readonly DBAppSetting<String> SendSecureEmailTo = new DBAppSetting<String>("SendSecureEmailTo", null, "When sending \"secure email\" we use one of two methods.\r\nThis setting is for method 2: Send to this address and hope it handles the signing and crypting \r\n(include XML-file with original recipients)\r\n\r\nAlso set SendSecureCertificateName.", privilege: (int)DBAppSettingPrivileges.PrivaViaSetter, group: DBAppSettingGroupEnum.Mail, trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// See description for SendSecureEmailTo
        /// </summary>
        public static readonly DBAppSetting<String> SendSecureCertificateName = new DBAppSetting<String>("SendSecureCertificateName", null, "See description for SendSecureEmailTo", privilege: (int)DBAppSettingPrivileges.PrivaViaSetter, group: DBAppSettingGroupEnum.Mail, trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// When sending a 'secure email' to exactly one receiver/cc with the email address specified by this setting, the title of the email is prefixed with
        /// the value from the extension field identified by MailTitlePrefixEntryKey.
        /// </summary>
        public static readonly DBAppSetting<String> MailTitlePrefixReceiverEmail = new DBAppSetting<String>("MailTitlePrefixReceiverEmail", "", "When sending a 'secure email' to exactly one receiver/cc with the email address specified by this setting, the title of the email is prefixed with the value from the extension field identified by MailTitlePrefixEntryKey.", privilege: (int)DBAppSettingPrivileges.PrivaViaSetter, group: DBAppSettingGroupEnum.Mail, trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// When sending a 'secure email' to exactly one receiver/cc with the email address specified by MailTitlePrefixReceiverEmail, the title of the email is prefixed with
        /// the value from the extension field identified by this setting. Must match the ExtensionData setup.
        /// </summary>
        public static readonly DBAppSetting<String> MailTitlePrefixEntryKey = new DBAppSetting<String>("MailTitlePrefixEntryKey", null, "When sending a 'secure email' to exactly one receiver/cc with the email address specified by MailTitlePrefixReceiverEmail, the title of the email is prefixed with the value from the extension field identified by this setting. Must match the ExtensionData setup.", 33, DBAppSettingGroupEnum.Mail, DBAppSettingFlagEnum.Empty, trim: AppSetting.TrimSetting.EnableTrim);
    }
}
