/*
 * Declares the server-wide F2 Touch settings as static DBAppSetting fields. Each field is built
 * from a storage key, a default value, a description, a privilege level and one or more groups.
 * Several settings only matter together: the Touch Id and remember-me logins depend on token
 * login, and the client certificate fields depend on F2TouchLoginWithClientCertificate. The one
 * method, TouchLightEnabled, reads two of these booleans and a special-advisor lookup to decide
 * whether a given user runs in Touch Light mode. It relies on DBAppSetting<bool> converting
 * implicitly to bool.
 */
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.F2Touch
{
	/// <summary>
	/// Server-wide settings for the F2 Touch app, each stored by name with its default and
	/// visibility.
	/// </summary>
	public class F2TouchAppSettings
	{
		/// <summary>
		/// Names are the database keys; renaming one loses any stored value and falls back to the
		/// default.
		/// </summary>
		public static readonly DBAppSetting<bool> AppCacheEnabled = new DBAppSetting<bool>("F2TouchAppCacheEnabled", true,
			"Set to true if it should be possible to use F2 Touch when there is no internet connection on a device.",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// This setting has its own key, separate from AppCacheEnabled, so the two are stored and
		/// changed independently; its default is also true.
		/// </summary>
		public static readonly DBAppSetting<bool> DossierCacheEnabled = new DBAppSetting<bool>("F2TouchDossierCacheEnabled", true,
			"Set to true if dossiers, documents and chats should be cached and hereby available when not having an internet connection.",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// Default 1048576 bytes is 1 MiB per document; this one is also sent to clients.
		/// </summary>
		public static readonly DBAppSetting<int> BackgroundDownloadFileSizeLimit = new DBAppSetting<int>("BackgroundDownloadFileSizeLimit", 1048576,
			"Max file size (in bytes) of each document that F2 Touch will automatically download in the background",
			DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// The GroupList puts this setting in both the F2Touch and the SecurityGroups groups. The
		/// Touch Id and remember-me settings below name it as a requirement in their descriptions.
		/// </summary>
		public static readonly DBAppSetting<bool> TokenLoginEnabled = new DBAppSetting<bool>("TokenLoginEnabled", true,
			"Whether or not token login is enabled on server. Token login is used by the F2 Touch app to directly perform actions e.g. from a push notification or to fetch data in background etc.",
			DBAppSettingPrivileges.PrivaViaInstaller, new GroupList { DBAppSettingGroupEnum.F2Touch, DBAppSettingGroupEnum.SecurityGroups });
		/// <summary>
		/// The value is a count of days, so the default of 30 gives login tokens a 30-day lifetime.
		/// Like TokenLoginEnabled, it is listed in both the F2Touch and the SecurityGroups groups.
		/// </summary>
		public static readonly DBAppSetting<int> LoginTokenLifetimeDays = new DBAppSetting<int>("LoginTokenLifetimeDays", 30,
			"Lifetime in days of the Login tokens used by F2 Touch (and later maybe also F2 Manager).",
			DBAppSettingPrivileges.PrivaViaInstaller, new GroupList { DBAppSettingGroupEnum.F2Touch, DBAppSettingGroupEnum.SecurityGroups });
		/// <summary>
		/// Only takes effect together with TokenLoginEnabled, per its description.
		/// </summary>
		public static readonly DBAppSetting<bool> TouchIdLoginEnabled = new DBAppSetting<bool>("F2TouchTouchIdLoginEnabled", true, 
			"Whether Touch Id Login is enabled or not, requires TokenLoginEnabled=true.", 
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// Its default is false, unlike TouchIdLoginEnabled, which defaults to true, so remember-me
		/// login stays off until it is set.
		/// </summary>
		public static readonly DBAppSetting<bool> RememberMeLoginEnabled = new DBAppSetting<bool>("F2TouchRememberMeLoginEnabled", false, 
			"Whether 'remember me' Login is enabled or not, requires TokenLoginEnabled=true.", 
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// ServerAndClientSides makes the value readable by clients as well as the server.
		/// </summary>
		public static readonly DBAppSetting<bool> AllowNonSupportedDeviceAccess = new DBAppSetting<bool>(
			"F2TouchAllowNonSupportedDeviceAccess", true,
			"Should devices not supported by F2 Touch be allowed to access the site after confirming.",
			DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// It uses PrivaViaSetter, as BackgroundDownloadFileSizeLimit and
		/// AllowNonSupportedDeviceAccess do, while most settings here use PrivaViaInstaller.
		/// </summary>
		public static readonly DBAppSetting<bool> DossierSignaturesEnabled = new DBAppSetting<bool>(
			"F2TouchDossierSignaturesEnabled", true,
			"Enables F2 Touch Dossier signatures.",
			DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// Raising this value makes clients discard their cached dossiers and chats.
		/// </summary>
		public static readonly DBAppSetting<int> F2TouchDataVersion = new DBAppSetting<int>(
			"F2TouchDataVersion", 0,
			"This value can be rolled if you for some reason need to clear all clients cached data of dossiers and chats.",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// TouchLightEnabled reads this first. When it is true, every user gets Touch Light and the
		/// special-advisor check is skipped.
		/// </summary>
		public static readonly DBAppSetting<bool> F2TouchLightServerEnabled = new DBAppSetting<bool>(
			"F2TouchLightServerEnabled", false,
			"Enables F2 Touch Light mode, which restricts access for F2 Touch to dossiers in 'My archive'.",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// Its description ties it to Touch Light, but nothing in this class links its value to
		/// F2TouchLightServerEnabled. Both settings must be set on their own.
		/// </summary>
		public static readonly DBAppSetting<bool> F2TouchHideExternalNetworkStatus = new DBAppSetting<bool>(
			"F2TouchHideExternalNetworkStatus", false,
			"Hides the network status bar for F2 Touch Light. Should be enabled for users always running F2 Touch in Touch Light mode.",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// The native database is the default; the web database is only meant as a fallback.
		/// </summary>
		public static readonly DBAppSetting<bool> IOSUseNativeDb = new DBAppSetting<bool>("IOSUseNativeDb", true,
			"Whether F2 Touch on IOS should use the native DB or the web DB for storing the cache. (Web DB should only be used "
			 + "in case the native DB gives unexpected errors).",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// It has its own key, apart from IOSUseNativeDb, so the two platforms can be switched
		/// separately. It also defaults to the native database.
		/// </summary>
		public static readonly DBAppSetting<bool> AndroidUseNativeDb = new DBAppSetting<bool>("AndroidUseNativeDb", true,
			"Whether F2 Touch on Android should use the native DB or the web DB for storing the cache. (Web DB should only be used "
			+ "in case the native DB gives unexpected errors).",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// Its default is false. Per its description, synchronization needs both this server
		/// setting and the client's own setting turned on.
		/// </summary>
		public static readonly DBAppSetting<bool> F2TouchContactSynchronizationEnabled = new DBAppSetting<bool>("F2TouchContactSynchronizationEnabled", false,
			"Lets users enable contact synchronization in F2 Touch, so that F2 users are saved as contacts on mobile devices. Note there is a client setting (default off) within the F2 Touch apps to enable synchronization, so this setting is a server-side kill switch for the feature.",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// Its key has no F2Touch prefix, like TokenLoginEnabled and EnableBundleDownload, so code
		/// that lists these settings cannot find them by a key prefix.
		/// </summary>
		public static readonly DBAppSetting<bool> HidingOfflineActionOptionEnabled = new DBAppSetting<bool>("HidingOfflineActionOptionEnabled", false, 
			"Whether F2 Touch shows the hide button for failed offline actions. Default is off, as we prefer that the user handles the errors instead of just hiding them.", 
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch); 
		/// <summary>
		/// The GroupList places it under both F2Touch and Documents. Its default is false, so
		/// approval processes stay read-only in the app until it is enabled.
		/// </summary>
		public static readonly DBAppSetting<bool> F2TouchEditingOfApprovalProcessesEnabled = new DBAppSetting<bool>("F2TouchEditingOfApprovalProcessesEnabled", false, "Whether F2 Touch can create and edit approval processes.",
			DBAppSettingPrivileges.PrivaViaInstaller, new GroupList { DBAppSettingGroupEnum.F2Touch, DBAppSettingGroupEnum.Documents });
		/// <summary>
		/// True selects WKWebView and false selects UIWebView. The default of true keeps WKWebView
		/// unless UIWebView is chosen on purpose.
		/// </summary>
		public static readonly DBAppSetting<bool> IOSUseWKWebView = new DBAppSetting<bool>("IOSUseWKWebView", true,
			"Whether F2 Touch on IOS should WKWebView or UIWebView. (UIWebView should only be used in case WKWebView gives unexpected errors, or touch is run in MDM).",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// The username field and optional regex below apply only when this is true.
		/// </summary>
		public static readonly DBAppSetting<bool> F2TouchLoginWithClientCertificate = new DBAppSetting<bool>("F2TouchLoginWithClientCertificate", false,
			"If true, a client certificate must be installed on the client for login. Also check settings F2TouchClientCertificateUsernameField and F2TouchClientCertificateUsernameRegex",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// The value names a Subject field, with a default of "CN". If the field holds more than
		/// the username, F2TouchClientCertificateUsernameRegex extracts it.
		/// </summary>
		public static readonly DBAppSetting<string> F2TouchClientCertificateUsernameKey = new DBAppSetting<string>("F2TouchClientCertificateUsernameKey", "CN",
			"When F2TouchLoginWithClientCertificate is enabled: Field of the client certificate Subject containing the username, eg. CN or E. Also check setting F2TouchClientCertificateUsernameRegex if needed.",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// The first regex group is the username; null means the whole certificate field is used.
		/// </summary>
		public static readonly DBAppSetting<string> F2TouchClientCertificateUsernameRegex = new DBAppSetting<string>("F2TouchClientCertificateUsernameRegex", null,
			"When F2TouchLoginWithClientCertificate is enabled: If the field indicated by F2TouchClientCertificateUsernameKey contains more than just the username, use this setting to specify a regex that extracts the username. The username should be in the first group matched by the regex. Example: (.+)@privavia.dk to extract username xyz from xyz@privavia.dk",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// Its default is null, so no issuer thumbprint is configured out of the box. Per its
		/// description, the comparison ignores letter case.
		/// </summary>
		public static readonly DBAppSetting<string> F2TouchClientCertificateIssuerThumbprint = new DBAppSetting<string>("F2TouchClientCertificateIssuerThumbprint", null,
			"When F2TouchLoginWithClientCertificate is enabled: Certificate Thumbprint for the issuer of client certificates. Case insensitive.",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// Turns off both verification and the revocation check; meant for development only.
		/// </summary>
		public static readonly DBAppSetting<bool> F2TouchClientCertificateDisableVerification = new DBAppSetting<bool>("F2TouchClientCertificateDisableVerification", false,
			"When F2TouchLoginWithClientCertificate is enabled: Set to true to disable client certificate verification, including the revocation check. Devel & debug use only.",
	DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// This setting is narrower than F2TouchClientCertificateDisableVerification, which per its
		/// description already skips the revocation check. Once that one is true, this value no
		/// longer changes anything.
		/// </summary>
		public static readonly DBAppSetting<bool> F2TouchClientCertificateDisableRevocationCheck = new DBAppSetting<bool>("F2TouchClientCertificateDisableRevocationCheck", false,
			"When F2TouchLoginWithClientCertificate is enabled: Set to true to disable client certificate revocation check. Devel & debug use only.",
	DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// Its default is false. The identity provider authority for this login comes from
		/// IdentityProviderUrl below.
		/// </summary>
		public static readonly DBAppSetting<bool> F2TouchLoginWithOpenIDConnect = new DBAppSetting<bool>("F2TouchLoginWithOpenIDConnect", false,
			"If true, F2 Touch will login using OpenID Connect.",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// TouchLightEnabled reads this only when F2TouchLightServerEnabled is false. Only then
		/// does it decide whether special advisors get Touch Light.
		/// </summary>
		public static readonly DBAppSetting<bool> F2TouchSpecialAdvisorUsesTouchLight = new DBAppSetting<bool>("F2TouchSpecialAdvisorUsesTouchLight", false,
			"If true, special advisors will have access to F2 Touch Light.",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// The stored key is "F2TouchIdentityProviderUrl", not the field name. Its default is null,
		/// so no authority is set until it is configured.
		/// </summary>
		public static readonly DBAppSetting<string> IdentityProviderUrl = new DBAppSetting<string>("F2TouchIdentityProviderUrl", null,
			"Authority URL for identity provider, e.g. https://login.microsoftonline.com/{tenant id}",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);
		/// <summary>
		/// With the default of 2, typing one character starts no search in F2 Touch lists, while a
		/// second character does.
		/// </summary>
		public static readonly DBAppSetting<int> SearchStringMinimumLength = new DBAppSetting<int>("F2TouchSearchStringMinimumLength", 2,
			"Minimum length of search string that triggers search in lists in F2 Touch. Avoids searching for very short strings while typing a search query",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);

		/// <summary>
		/// Its default is false, so by default the server does not tell clients it supports bundle
		/// download.
		/// </summary>
		public static readonly DBAppSetting<bool> EnableBundleDownload = new DBAppSetting<bool>("EnableBundleDownload", false,
			"When true the server will tell clients that it suports bundle download",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);


		/// <summary>
		/// Its default is null, and its key has no F2Touch prefix, but it is still listed under the
		/// F2Touch group.
		/// </summary>
		public static readonly DBAppSetting<string> F2MessengerUrl = new DBAppSetting<string>("F2MessengerUrl", null,
			"URL for F2 Messenger",
			DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.F2Touch);

		/// <summary>
		/// Touch Light applies to everyone when the server setting is on, otherwise only to special
		/// advisors when that setting is on.
		/// </summary>
		public static bool TouchLightEnabled(EsdhUserInfo userInfo)
		{
			// The advisor lookup only runs when F2TouchSpecialAdvisorUsesTouchLight is true.
			return F2TouchLightServerEnabled || (F2TouchSpecialAdvisorUsesTouchLight && F2GeneralServerAppSettings.IsSpecialAdvisor(userInfo.Login));
		}
	}
}
