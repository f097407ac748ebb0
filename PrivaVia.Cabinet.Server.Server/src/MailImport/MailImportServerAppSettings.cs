using System.Collections.Generic;
using PrivaVia.Collections.Dictionary;
using PrivaVia.DBAppSettings;
using PrivaVia.StringUtility;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.MailImport
{
	/// <summary>
	/// For database app settings for something related to mail import
	/// </summary>
	public class MailImportServerAppSettings
	{
		/// <summary>
		/// Stored as a database app setting, listed under both the Mail and Parties groups, and off
		/// by default.
		/// </summary>
		public static readonly DBAppSetting<bool> AttachReplyToCaseWhenUnitNotInCaseAccessRestriction = new DBAppSetting<bool>(
			//BEGIN TRANSLATION
			description: "Attach a reply to a unit mailbox to its case when the case does not have the given unit in its access restriction and add the unit to the dossier access restriction.", defaultValue: false,
			//END TRANSLATION
			appSettingKey: "AttachReplyToCaseWhenUnitNotInCaseAccessRestriction",
			groups: new List<DBAppSettingGroupEnum>()
			{
				DBAppSettingGroupEnum.Mail,
				DBAppSettingGroupEnum.Parties,
			},
			flag: DBAppSettingFlagEnum.Empty,
			privilege: 35);

		/// <summary>
		/// Keys are compared ordinal ignoring case, so "Example.COM" and "example.com" hit the same
		/// entry. The default is an empty dictionary, so no domain has a mailbox until one is
		/// configured.
		/// </summary>
		public static readonly DBAppSetting<Dictionary<string, string>, OrdinalIgnoreCaseStringDictionary<string>> DefaultImportDomainToMailBox = DBAppSettingHelper.CreateOrdinalIgnoreCaseStringDictionaryDBAppSetting<string>(
			appSettingKey: "DefaultImportDomainToMailBox",
			//BEGIN NOTRANSLATE
			defaultValue: new OrdinalIgnoreCaseStringDictionary<string>(),
			description: "", privileges: new List<int> { 34 },
			//END NOTRANSLATE
			groups: new List<DBAppSettingGroupEnum>
			{
				DBAppSettingGroupEnum.Mail,
			},
			flags: new List<DBAppSettingFlagEnum>());

		/// <summary>
		/// Parsed from a human readable size such as the default "200 MB", and the parsed long is
		/// what callers read. Per the description, 0 means no limit.
		/// </summary>
		public static readonly DBAppSettingCached<long, string> MaxMessageSize = new DBAppSettingCached<long, string>(
			appSettingKey: "MaxMessageSize",
			transformer: HumanReadableByteSizeConverter.ConvertFromString,
			//BEGIN NOTRANSLATE
			defaultValue: "200 MB",
			description: "The maximal size of mails to import into F2. Set to 0 for unlimited.",
			//END NOTRANSLATE
			privilege: 35,
			group: DBAppSettingGroupEnum.Mail);

		/// <summary>
		/// The default is a placeholder token rather than an address. Per the description, an empty
		/// value makes the system user the sender.
		/// </summary>
		public static readonly DBAppSetting<string> MailIssuesNotificationSender = new DBAppSetting<string>(
			//BEGIN TRANSLATION
			description: "The email address to use as sender in notifications about mail import problems. The system user will be used if empty.",
			//END TRANSLATION
			//BEGIN NOTRANSLATE
			defaultValue: "$SupportMailSender$",
			appSettingKey: "MailIssuesNotificationSender",
			//END NOTRANSLATE
			group: DBAppSettingGroupEnum.Mail,
			privilege: 35);

		/// <summary>
		/// Get the default mailbox for a given domain
		/// </summary>
		/// <param name="domain"></param>
		/// <returns>null if no mailbox found for the given domain</returns>
		public static string GetDefaultMailBoxForDomain(string domain)
		{
			// Returns null both when the domain is absent and when it maps to a null value, so
			// callers can't tell those two cases apart.
			string defaultMailbox;

			return (DefaultImportDomainToMailBox.Value.TryGetValue(domain, out defaultMailbox)) ? defaultMailbox : null;
		}
	}
}
