/*
 * Declares the CPR-related settings as shared static read-only fields, each built once when the
 * class is first used. Each gets a name prefixed with "CPR.", a value of its own type and the same
 * trim option, so other code reads settings through these fields.
 */
using PrivaVia.Utility;
using System.Collections.Generic;

namespace PrivaVia.CPR
{
	public static class CPRAppSettings
	{
		public static readonly AppSetting<bool> EnableAutomaticHyphen = new AppSetting<bool>("CPR.EnableAutomaticHyphen", true, false, null, AppSetting.TrimSetting.EnableTrim);
		/// <summary>
		/// The pattern accepts three forms. The first is DDMMYY, with day 01-31 and month 01-12,
		/// then an optional '-' or '+' and four digits, e.g. "010183-2345". The second is exactly
		/// eight digits, e.g. "12345678". The third is the empty string, matched by the trailing
		/// empty alternative. The pattern does not check that the day exists in that month.
		/// </summary>
		public static readonly AppSetting<string> Format = new AppSetting<string>("CPR.Format", "^(((0[1-9]|[12]\\d|3[01])(0[1-9]|1[0-2])\\d{2}[-+]?\\d{4})|(\\d{8})|)$", false, null, AppSetting.TrimSetting.EnableTrim);
		public static readonly AppSetting<string> FormatTitle = new AppSetting<string>("CPR.FormatTitle", "CPR: DDMMYY-NNNN or DDMMYYNNNN e.g.: 010183-2345\nCVR: NNNNNNNN e.g.: 12345678", false, null, AppSetting.TrimSetting.EnableTrim);
		public static readonly AppSetting<int> MinimumStringLength = new AppSetting<int>("CPR.MinimumStringLength", 10, false, null, AppSetting.TrimSetting.EnableTrim);
		public static readonly AppSetting<bool> IntegrationForUsersEnabled = new AppSetting<bool>("CPR.IntegrationForUsersEnabled", false, false, null, AppSetting.TrimSetting.EnableTrim);
		public static readonly AppSetting<string> ServicesLoginUri = new AppSetting<string>("CPR.ServicesLoginUri", null, false, null, AppSetting.TrimSetting.EnableTrim);
		public static readonly AppSetting<string> ServicesQueryUri = new AppSetting<string>("CPR.ServicesQueryUri", null, false, null, AppSetting.TrimSetting.EnableTrim);
		public static readonly AppSetting<string> ServicesUserId = new AppSetting<string>("CPR.ServicesUserId", null, false, null, AppSetting.TrimSetting.EnableTrim);
		public static readonly AppSetting<bool> ServicesKeepAlive = new AppSetting<bool>("CPR.ServicesKeepAlive", true, false, null, AppSetting.TrimSetting.EnableTrim);
		public static readonly AppSetting<string> ProtectedAddressPrefix = new AppSetting<string>("CPR.ProtectedAddressPrefix", "", false, null, AppSetting.TrimSetting.EnableTrim);
		/// <summary>
		/// The dictionary passed in is created empty once, at type initialization, and shared
		/// through this static field.
		/// </summary>
		public static readonly AppSetting<Dictionary<string, string>> StatusCodePrefixDictionary = new AppSetting<Dictionary<string, string>>("CPR.StatusCodePrefixDictionary", new Dictionary<string, string>(), false, null, AppSetting.TrimSetting.EnableTrim);
	}
}
