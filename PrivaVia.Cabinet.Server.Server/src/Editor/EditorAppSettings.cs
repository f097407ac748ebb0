/*
 * Declares the editor's WebView settings as static DBAppSetting fields, each built from its own
 * name, a default value, a description, a number, a settings group and, for some, flags. Two
 * helpers read them. UserIsInAllowedSet tests a login against a user list.
 * GetWebViewInitializationArgs turns the spell-checking languages into per-language pooled-view
 * counts, using WebViewInitializationArgs only when the WebViewPrefilledPool beta flag is on.
 */
using PrivaVia.Collections.Dictionary;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Preview;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Editor
{
  /// <summary>
  /// All members are static, so the class holds no instance state; each setting is read through its
  /// Value.
  /// </summary>
  public class EditorAppSettings
  {
		/// <summary>
		/// This is one of the entries flagged ClientSetting. It uses the overload with two trailing
		/// arguments, false and null.
		/// </summary>
		public static readonly DBAppSetting<string> MinimumRequiredWebViewVersion = new DBAppSetting<string>(
				nameof(MinimumRequiredWebViewVersion),
				String.Empty,
				"String to determine the mininmum version of the chromium version of Microsoft Edge Runtime must be installed to run. An empty string means all versions allowed, keyword: 'disable' will turn off the functionality",
				33,
				DBAppSettingGroupEnum.General | DBAppSettingGroupEnum.Debug,
				new FlagList { DBAppSettingFlagEnum.ClientSetting },
				false,
				null);

		/// <summary>
		/// The string array has the same shape as UserIsInAllowedSet's allowedUsers parameter. With
		/// the empty default, that check returns false for every user. The RequiresRestart flag
		/// marks changes as taking effect only after a restart.
		/// </summary>
		public static readonly DBAppSetting<string[]> UsersForWebViewPrioritizesNewestRelease = new DBAppSetting<string[]>(
			nameof(UsersForWebViewPrioritizesNewestRelease),
			new string[0],
			"List of users for whom this settings is turned on. When activated WebView will prioritize the newest installed edge app as it's primary displayer. Use this to test newer builds on f.ex. Canary.\n\r" +
			"Users are to entered as a comma-separated list e.g. 'USER_A, USER_B, USER_C'. If the list only contains the entry '*' it is enabled for all users.",
			33,
			DBAppSettingGroupEnum.General | DBAppSettingGroupEnum.Debug,
			new FlagList { DBAppSettingFlagEnum.RequiresRestart, DBAppSettingFlagEnum.ClientSetting });

		/// <summary>
		/// This also defaults to an empty user list. Unlike the previous setting, it passes no flag
		/// list.
		/// </summary>
		public static readonly DBAppSetting<string[]> UsersForUseFixedWebViewVersion = new DBAppSetting<string[]>(
			nameof(UsersForUseFixedWebViewVersion),
			new string[0],
			"Determines for which users the WebView will load from a fixed version. " +
			"Requires there to be a webview installation in F2Service/Resources/WebView/[fixedversionname].cab to load from. " +
			"Fixed versions can be fetched from https://developer.microsoft.com/en-us/microsoft-edge/webview2/#download-section.",
			33,
			DBAppSettingGroupEnum.General | DBAppSettingGroupEnum.Debug);

		/// <summary>
		/// The default is a single CSS declaration string, not a list.
		/// </summary>
		public static readonly DBAppSetting<string> WebViewDefaultEditorStyle = new DBAppSetting<string>(
			nameof(WebViewDefaultEditorStyle),
			"font-family:Calibri, Helvetica, sans-serif;font-size:12pt",
			"CSS styling of the default behaviour for the text in the editor. See default value for example.",
			33,
			DBAppSettingGroupEnum.General | DBAppSettingGroupEnum.Debug);

		/// <summary>
		/// This is the only setting here whose default is null rather than an empty or filled
		/// value.
		/// </summary>
		public static readonly DBAppSetting<string> WebViewBrowserArguments = new DBAppSetting<string>(
			nameof(WebViewBrowserArguments),
			null,
			"A list of arguments that can be passed to the browser, following the specification from: https://learn.microsoft.com/en-us/dotnet/api/microsoft.web.webview2.core.corewebview2environmentoptions.additionalbrowserarguments. " +
			"This should most likely only be used for disabling ms features in case of unintended behavior (see the following comment https://github.com/MicrosoftEdge/WebView2Feedback/issues/2140#issuecomment-1034348165).",
			33,
			DBAppSettingGroupEnum.General | DBAppSettingGroupEnum.Debug);

		/// <summary>
		/// Keys are display titles and values are language codes; title lookups ignore case.
		/// </summary>
		public static readonly DBAppSetting<Dictionary<string, string>, OrdinalIgnoreCaseStringDictionary<string>>
			WebViewSpellCheckingLanguages = DBAppSettingHelper.CreateOrdinalIgnoreCaseStringDictionaryDBAppSetting<string>(
				nameof(WebViewSpellCheckingLanguages),
				new ()
				{
					{ "Dansk", "da-DK" },
					{ "English", "en-US" }
				},
				"List of spelling languages as tuples of the type 'title'#'languageCode') - see default value for example. OBS: the titles will not be translated by the dict." +
				"Consult http://www.lingoes.net/en/translator/langcode.htm for more language codes.",
				new List<int> { 33 },
				new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.General | DBAppSettingGroupEnum.Debug },
				new FlagList { DBAppSettingFlagEnum.ClientSetting });


		/// <summary>
		/// In this class, it is read only by GetBetaInitializationArgs, so it has no effect while
		/// the pooling beta flag is off. For example, &lt;*;1&gt;,&lt;da-DK;5&gt; gives da-DK five
		/// views and every other language one.
		/// </summary>
		public static readonly DBAppSetting<List<(string lang, int count)>> WebViewInitializationArgs = new DBAppSetting<List<(string, int)>>(
			nameof(WebViewInitializationArgs),
			new() { ("*", 1) },
			"A list of tuples that define how many prepooled webviews are created when the client starts. This might help reduce the occurence of 'blackscreen' instances when (un)docking laptops to external screens. A catch-all for languages is available with the name of '*'. Example: <*;1>,<da-DK;5>,<en-UK;3>",
			new List<int> { 33 },
			new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.General | DBAppSettingGroupEnum.Debug },
			new FlagList { DBAppSettingFlagEnum.ClientSetting, DBAppSettingFlagEnum.RequiresRestart });


		/// <summary>
		/// The default offers seven sizes, from 8 to 36.
		/// </summary>
		public static readonly DBAppSetting<int[]> WebViewFontSizes = new DBAppSetting<int[]>(
			nameof(WebViewFontSizes),
			new[] { 8, 10, 12, 14, 18, 24, 36 },
			"List of font sizes available in the editor - see default value for example.",
			new List<int> { 33 },
			new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.General | DBAppSettingGroupEnum.Debug },
			new FlagList { DBAppSettingFlagEnum.ClientSetting });

		/// <summary>
		/// Off by default, so adding words to the dictionary is unavailable unless this is enabled.
		/// </summary>
		public static readonly DBAppSetting<bool> AddToSpellCheckDictionaryEnabledInEditor = new DBAppSetting<bool>(
			nameof(AddToSpellCheckDictionaryEnabledInEditor),
			false,
			"Determines whether users can add misspelled words to the 'dictionary', which means those words will not appear as if they are misspelled going forward. It will work globally on the user's computer," +
			" i.e. the words will not appear as if they are misspelled in Edge either.",
			35,
			DBAppSettingGroupEnum.General | DBAppSettingGroupEnum.Debug);

		/// <summary>
		/// Passes DBAppSettingFlagEnum.Empty explicitly instead of leaving the flags out. The
		/// default of false leaves the startup clearing in effect.
		/// </summary>
		public static readonly DBAppSetting<bool> DisableClearingWebViewPreferencesOnClientStartup = new DBAppSetting<bool>(
			nameof(DisableClearingWebViewPreferencesOnClientStartup),
			false,
			"This setting determines whether clients should clear their webview preferences files on startup - the clearing is done to avoid making spell check malfunction.",
			35,
			DBAppSettingGroupEnum.General | DBAppSettingGroupEnum.Debug,
			DBAppSettingFlagEnum.Empty);

		/// <summary>
		/// Uses the longest constructor form, which adds AppSetting.TrimSetting.EnableTrim and
		/// three trailing false values after the flag, false and null arguments.
		/// </summary>
		public static readonly DBAppSetting<bool> Handling_ERR_CACHE_READ_FAILURE_WithWebViewReload = new DBAppSetting<bool>(
		  nameof(Handling_ERR_CACHE_READ_FAILURE_WithWebViewReload),
		  false,
		  "This setting enables handling of specific Network.loadingFailure error 'ERR_CACHE_READ_FAILURE' in web view identifying this with DevTools and responding with Reload of WebView.",
			34,
			DBAppSettingGroupEnum.General | DBAppSettingGroupEnum.Debug,
			DBAppSettingFlagEnum.Empty,
			false,
			null,
			AppSetting.TrimSetting.EnableTrim,
			false,
			false,
			false);

		/// <summary>
		/// Only currentUserInfo.Login is read. allowedUsers must be non-null, because its Length is
		/// read before anything else.
		/// </summary>
		public static bool UserIsInAllowedSet(string[] allowedUsers, EsdhUserInfo currentUserInfo)
		{
			// An empty list admits nobody, so the default empty array keeps the feature off for
			// all users.
			if (allowedUsers.Length == 0)
				return false;

			// A single "*" entry admits every user; "*" mixed with other names has no wildcard
			// meaning and is compared as a login.
			if (allowedUsers.Length == 1 && allowedUsers[0] == "*")
				return true;
			
			// Logins are compared case-insensitively under the current culture, so "user_a"
			// matches "USER_A".
			return allowedUsers.Any(u => u.Equals(currentUserInfo.Login, StringComparison.CurrentCultureIgnoreCase));
		}


		/// <summary>
		/// Returns one initialization entry per configured spell-check language, lazily evaluated
		/// on enumeration.
		/// </summary>
		public static IEnumerable<WebViewInitializationDTO> GetWebViewInitializationArgs(ISharedSettingsService sharedSettings)
		{
			// The pooled views are keyed by language code (the dictionary values, e.g. "da-DK"),
			// not by the display titles.
			IEnumerable<string> availableLanguages = WebViewSpellCheckingLanguages.Value.Values;
			// With the pooling beta flag off, every spelling language gets exactly one pooled view
			// and WebViewInitializationArgs is ignored.
			if(sharedSettings.HasBetaFlagEnabled(Product.F2.Common.BetaMode.BetaFlags.WebViewPrefilledPool))
				return GetBetaInitializationArgs(availableLanguages);
			else
				return GetInitializationArgs(availableLanguages);
		}

		/// <summary>
		/// This is the path taken when the beta flag is off: every available language gets a count
		/// of exactly 1, whatever WebViewInitializationArgs holds.
		/// </summary>
		private static IEnumerable<WebViewInitializationDTO> GetInitializationArgs(IEnumerable<string> availableLanguages)
		{
			// The output order follows the order in which the dictionary enumerates its values.
			foreach (var language in availableLanguages)
			{
				yield return new WebViewInitializationDTO(language, 1);
			}
			yield break;
		}

		/// <summary>
		/// Example: args &lt;*;2&gt;,&lt;da-DK;5&gt; with languages da-DK and en-US yield da-DK:5
		/// and en-US:2.
		/// </summary>
		private static IEnumerable<WebViewInitializationDTO> GetBetaInitializationArgs(IEnumerable<string> availableLanguages)
		{
			(string, int) catchAll = WebViewInitializationArgs.Value.FirstOrDefault(pair => pair.Item1 == "*");
			// The catch-all count is floored at 1, so a missing "*" entry or "<*;0>" still pools
			// one view per language; explicit per-language counts are used as given, including 0.
			int globalCount = Math.Max(catchAll.Item2, 1);
			// Each language does a linear search of the configured list. If a language appears
			// twice, FirstOrDefault picks the first entry, so for <da-DK;5>,<da-DK;2> the count is
			// 5.
			foreach (var language in availableLanguages)
			{
				(string, int) match = WebViewInitializationArgs.Value.FirstOrDefault(pair => pair.Item1 == language);
				// A language absent from WebViewInitializationArgs is detected by comparing to the
				// default tuple (null, 0); it then gets the catch-all count.
				yield return match.Equals(default((string, int)))
					? new WebViewInitializationDTO(language, globalCount)
					: new WebViewInitializationDTO(language, match.Item2);
			}
		}
	}
}
