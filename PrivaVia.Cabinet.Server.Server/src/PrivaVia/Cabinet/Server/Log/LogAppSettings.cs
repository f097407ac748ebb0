/*
 * Declares the logging and support-mail settings, and resolves a per-user client log level from a
 * configured list of user and level pairs. ClientAPMLogLevel reads ClientAPMUsers.Value and
 * matches the current login ignoring case under the current culture. It returns that entry's
 * level, or 0 when the list is empty or nothing matches. The two support-mail settings and
 * ClientAPMUsers are DBAppSettings with PrivaViaSetter privilege in the General group, while
 * DisabledLogPoints is a plain AppSetting defaulting to null.
 */
using PrivaVia.Cabinet.Server.Server.DBAppSettings;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using System;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Log
{
	public static class LogAppSettings
	{
		public static readonly AppSetting<string[]> DisabledLogPoints = new AppSetting<string[]>("DisabledLogPoints", null);

		public static readonly DBAppSetting<string[]> SupportMailReceiver = new DBAppSetting<string[]>(
			"SupportMailReceiver",
			defaultValue: null,
			description: $"Recipient of the 'Client Error' and 'Support request' emails.{Environment.NewLine}{Environment.NewLine}" +
			             $"If the F2 client (or F2 Manager) encounters an error, an email with the ClientLog is sent. This setting determines who receives these emails.{Environment.NewLine}{Environment.NewLine}" +
			             $"Multiple receivers can be specified - use comma as a separator.",
			privilege: (int)DBAppSettingPrivileges.PrivaViaSetter, group: DBAppSettingGroupEnum.General);
		
		public static readonly DBAppSetting<string> SupportMailSender = new DBAppSetting<string>(
			"SupportMailSender",
			defaultValue: null,
			description: $"Sender for the 'Client Error' and 'Support request' emails sent by the F2 client or F2 Manager. " +
						 $"{Environment.NewLine}{Environment.NewLine}" +
						 $"If the F2 client (or F2 Manager) hits an error, an email with the ClientLog is sent. Normally the sender of this email is the end users email address. If the user doesn't have an email address, the email sender will be set to the address defined in this setting.",
			privilege: (int)DBAppSettingPrivileges.PrivaViaSetter, group: DBAppSettingGroupEnum.General);

		/// <summary>
		/// The default is an empty array rather than null, so with the default value
		/// ClientAPMLogLevel takes the Length check and returns 0.
		/// </summary>
		public static readonly DBAppSetting<(string userName, int loglevel)[]> ClientAPMUsers = new DBAppSetting<(string userName, int loglevel)[]>(
			"ClientAPMUsers",
			Array.Empty<(string userName, int loglevel)>(),
			description: $"A list of tuples containing a username and a log level. The specified user will have their client start logging additional data based on the level specified after restarting their clients. Available loglevels are: 'Error = 1, Warn = 2, Info = 3, Debug = 4, Trace = 5'.{Environment.NewLine}Example: <XYZ; 3>, <QW; 1> will log all events of type Error, Warn and Info for the user XYZ but only Error for QW.",
			privilege: (int)DBAppSettingPrivileges.PrivaViaSetter, group: DBAppSettingGroupEnum.General,
			flag: DBAppSettingFlagEnum.EnvironmentSetting);

		public static int ClientAPMLogLevel(EsdhUserInfo currentUserInfo)
		{
			// Returns 0 at once for an empty list, without searching it.
			if (ClientAPMUsers.Value.Length == 0)
			{
				return 0;
			}
			
			// With duplicate logins, the first matching entry wins; when nothing matches,
			// FirstOrDefault yields the default tuple (null, 0).
			var user = ClientAPMUsers.Value.FirstOrDefault(i => i.userName.Equals(currentUserInfo.Login, StringComparison.CurrentCultureIgnoreCase));
			
			// A matched entry's name equals the login, so it is never the default (null, 0) tuple;
			// this test therefore detects only the no-match case. For example, with <XYZ; 3>,
			// login "xyz" returns 3 and login "abc" returns 0.
			if (user == default((string userName, int loglevel)))
			{
				return 0;
			}

			return user.loglevel;
		}
	}
}
