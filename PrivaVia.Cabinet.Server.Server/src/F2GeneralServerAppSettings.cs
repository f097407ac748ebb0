/*
 * Declares the server's configuration entries as static readonly fields, plus a few static helpers
 * that read them. Plain AppSetting fields take only a key and sometimes a default, while
 * DBAppSetting fields also carry a description, a privilege value, a group and flags such as
 * ClientSetting. The helpers read a setting's Value at call time. Beta features are gated by the
 * BetaMode switch and parsed from names into flag enums. Several login lists become per-user
 * checks, where "*" stands for any login in every list except the special advisor one. All fields
 * are set once when the type initializes, in declaration order, and the beta descriptions are
 * built from the enum names at that moment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PrivaVia.Collections.Dictionary;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.BetaMode;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    public static class F2GeneralServerAppSettings
    {
        // App settings closely related to internals of server but not used by it, types has to match the underlying applications server configuration.
        public static readonly MergeableAppSetting<string> LicenseFilePath = new MergeableAppSetting<string>("LicenseFilePath", x => x);

        // Must start with alpha [A-Z Case insensitive] character; any chars after must be alpha numeric, "+", "-", "." case insensitive
        public static readonly DBAppSetting<string> CustomURLProtocolName = new DBAppSetting<string>("CustomURLProtocolName",
                                                                                                      "f2p",
                                                                                                      "Custom URL protocol for opening F2 desktop client via URLs. WARNING: Changing the protocol name breaks existing links.",
                                                                                                      DBAppSettingPrivileges.PrivaViaSuperSetter,
                                                                                                      DBAppSettingGroupEnum.General,
                                                                                                      new FlagList { DBAppSettingFlagEnum.ClientSetting, DBAppSettingFlagEnum.ObjectSpecific }
        );

        /// <summary>
        /// The default is null, so until a prefix is configured, reading Value yields null. This
        /// entry uses the overload that takes a single flag rather than a FlagList.
        /// </summary>
        public static readonly DBAppSetting<string> F2PToHttpProxyUrlPrefix = new DBAppSetting<string>("F2PToHttpProxyUrlPrefix",
                                                                                                        defaultValue: null,
                                                                                                        description: "URL for proxy that will transform http-links to corresponding f2p-links.",
                                                                                                        DBAppSettingPrivileges.PrivaViaSuperSetter,
                                                                                                        DBAppSettingGroupEnum.General,
                                                                                                        DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// Also defaults to null and is built with the same privilege, group and single-flag
        /// overload as F2PToHttpProxyUrlPrefix.
        /// </summary>
        public static readonly DBAppSetting<string> SpeedTestUrl = new DBAppSetting<string>("SpeedTestUrl",
                                                                                           defaultValue: null,
                                                                                           description: "Target url when running the speed test - when set to a value will show up in the backstage under 'about'",
                                                                                           DBAppSettingPrivileges.PrivaViaSuperSetter,
                                                                                           DBAppSettingGroupEnum.General,
                                                                                           DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// The key contains a dot and differs from the field name, so lookups go by that literal
        /// key rather than the field name; 99 is passed as its default.
        /// </summary>
        public static readonly AppSetting<int> DossierLocationStatusUnreadLimit = new AppSetting<int>("DossierLocationStatus.UnreadLimit", 99);

        public static readonly AppSetting<string> TmpDir = new AppSetting<string>("tmpdir");

        /// <summary>
        /// The culture of a thread whose user has no language of its own.
        /// </summary>
        public static readonly AppSetting<string> Culture = new AppSetting<string>("Culture");

        /// <summary>
        /// Both mail entries take only a key, with no default or description. The keys are string
        /// literals, so renaming a field leaves the configured key unchanged.
        /// </summary>
        public static readonly AppSetting<string> SMTPserver = new AppSetting<string>("SMTPserver");
        public static readonly AppSetting<string> MailServerAddress = new AppSetting<string>("MailServerAddress");


        public static readonly AppSetting<string> ServerDescription = new AppSetting<string>("ServerDescription");
        public static readonly AppSetting<string> ServerMOTD = new AppSetting<string>("ServerMOTD");

        public static readonly AppSetting<string> ServerRequiresClientVersion = new AppSetting<string>("ServerRequiresClientVersion");




        // F2 app settings
        public static readonly DBAppSetting<string> ExternalPartyLinkUrl = new DBAppSetting<string>(nameof(ExternalPartyLinkUrl),
                                                                                                    "",
                                                                                                    "Specifies the site url for the external parties",
                                                                                                    34,
                                                                                                    DBAppSettingGroupEnum.Parties,
                                                                                                    new List<DBAppSettingFlagEnum> { DBAppSettingFlagEnum.ClientSetting }
        );

        /// <summary>
        /// nameof ties the stored key to the field name here, as it does for ExternalPartyLinkUrl,
        /// so renaming this field also renames the key it is stored under. The privilege is passed
        /// as the raw value 34, matching ExternalPartyLinkUrl.
        /// </summary>
        public static readonly DBAppSetting<string> ExternalPartyLinkTitle = new DBAppSetting<string>(nameof(ExternalPartyLinkTitle),
                                                                                                      "",
                                                                                                      "Specifies the title for the external parties",
                                                                                                      34,
                                                                                                      DBAppSettingGroupEnum.Parties,
                                                                                                      DBAppSettingFlagEnum.ClientSetting
        );

        /// <summary>
        /// The privilege enum is cast to int to fit the overload that takes a raw int and a flag
        /// list, the same shape ExternalPartyLinkUrl uses with its literal 34. The key literal
        /// starts in lowercase and must stay as written.
        /// </summary>
        public static readonly DBAppSetting<string> cTubeUrl = new DBAppSetting<string>("cTubeUrl",
                                                                                    "http://localhost/f2/main/site",
                                                                                    "URL for retrieving cTube videoes",
                                                                                    (int)DBAppSettingPrivileges.PrivaViaSuperSetter,
                                                                                    DBAppSettingGroupEnum.Search,
                                                                                    new List<DBAppSettingFlagEnum> { DBAppSettingFlagEnum.ClientSetting }
        );

        /// <summary>
        /// Read directly as a bool in EnabledUserIndependentBetaFlags and EnabledBetaFlagsForUser.
        /// When it evaluates false, both return no flags, whatever UserIndependentBetaFlags and
        /// UsersWithBetaFlags hold. No default is passed here.
        /// </summary>
        public static readonly AppSetting<bool> BetaMode = new AppSetting<bool>("BetaMode");

        /// <summary>
        /// The description is composed during type initialization by listing each GeneralBetaFlags
        /// name, so adding an enum member updates the text without touching this string. The null
        /// default is treated as no flags by EnabledUserIndependentBetaFlags. Entries must spell
        /// enum names exactly, because the parse there is case-sensitive and unknown names are
        /// dropped.
        /// </summary>
        public static readonly DBAppSetting<string[]> UserIndependentBetaFlags = new DBAppSetting<string[]>("UserIndependentBetaFlags", (string[]) null,
                                                                                                            "Comma-separated list of enabled beta features that are independent of users - only applicable if general app-setting 'BetaMode' (not available F2 Configuration) is set."
                                                                                                            + Environment.NewLine + Environment.NewLine
                                                                                                            + $"Current supported user independent beta features:{Environment.NewLine}{Environment.NewLine}{GetTextualRepresentationForBetaFlags(typeof(GeneralBetaFlags))}",
                                                                                                            new List<Int32>() { (int)DBAppSettingPrivileges.PrivaViaSuperSetter }, new List<DBAppSettingGroupEnum>() { DBAppSettingGroupEnum.BetaMode }, new List<DBAppSettingFlagEnum>() { DBAppSettingFlagEnum.ClientSetting });

        /// <summary>
        /// Built through the helper so the value is an OrdinalIgnoreCaseStringDictionary. Each key
        /// is a BetaFlags name and each value is an array of logins, where "*" means all users. The
        /// default is an empty dictionary, which yields no flags. The supported-features list at
        /// the end of the description is generated from BetaFlags during type initialization.
        /// </summary>
        public static readonly DBAppSetting<Dictionary<String, String[]>, OrdinalIgnoreCaseStringDictionary<String[]>> UsersWithBetaFlags = DBAppSettingHelper.CreateOrdinalIgnoreCaseStringDictionaryDBAppSetting<string[]>("UsersWithBetaFlags", new OrdinalIgnoreCaseStringDictionary<string[]>(), "Assign beta features to certain user logins - only applicable if general app-setting 'BetaMode' (not available F2 Configuration) is set."
                                                                                                                                                                                                                             + Environment.NewLine + Environment.NewLine
                                                                                                                                                                                                                             + $"Usage and resulting beta features enabled:{Environment.NewLine}DocumentPostMerge#*,DossierPreviewCaching#ab#cd{Environment.NewLine}{Environment.NewLine}"
                                                                                                                                                                                                                             + $" - Merging with post-merge enabled for all users{Environment.NewLine}"
                                                                                                                                                                                                                             + $" - DossierPreviewCaching enabled for users 'ab' and 'cd'{Environment.NewLine}{Environment.NewLine}"
                                                                                                                                                                                                                             + $"Current supported beta features:{Environment.NewLine}{Environment.NewLine}{GetTextualRepresentationForBetaFlags(typeof(BetaFlags))}",
                                                                                                                                                                                                                             privileges: new List<System.Int32>() { (int)DBAppSettingPrivileges.PrivaViaSuperSetter }, groups: new List<DBAppSettingGroupEnum>() { DBAppSettingGroupEnum.BetaMode }, flags: new List<DBAppSettingFlagEnum>() { DBAppSettingFlagEnum.ClientSetting });

        public static readonly DBAppSetting<string> F2TemplateDir = new DBAppSetting<string>("F2TemplateDir",
                                                                                             "F2Templates",
                                                                                             "Directory for F2TemplateDir. Can be an absolute- or relative path",
                                                                                             DBAppSettingPrivileges.PrivaViaSuperSetter,
                                                                                             DBAppSettingGroupEnum.General,
                                                                                             DBAppSettingFlagEnum.ClientSetting);

        public static readonly DBAppSetting<bool> AllowIndividualThemingOfClient = new DBAppSetting<bool>("AllowIndividualThemingOfClient",
                                                                                                          false,
                                                                                                          "When turned on users can individually theme the client",
                                                                                                          DBAppSettingPrivileges.PrivaViaSuperSetter,
                                                                                                          DBAppSettingGroupEnum.General,
                                                                                                          DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// Uses the long constructor overload: after the flag it passes false, null, trimming
        /// enabled and three false values. CompatibilityModeShowButton and the number-style entries
        /// below pass the same tail.
        /// </summary>
        public static readonly DBAppSetting<Boolean> CanHtmlShowInCompatibilityMode = new DBAppSetting<Boolean>("CanHtmlShowInCompatibilityMode",
                                                                                                                true,
                                                                                                                "Some e-mails are written in an HTML style such that they can't be properly displayed by Internet Explorer 7 that F2 uses in its HTML editor/viewer. This setting enables a context menu option to use Internet Explorer 11 to display the e-mail (at the cost of the spell checker not working).",
                                                                                                                34,
                                                                                                                DBAppSettingGroupEnum.Parties,
                                                                                                                DBAppSettingFlagEnum.ClientSetting,
                                                                                                                false, null, AppSetting.TrimSetting.EnableTrim, false, false, false);

        /// <summary>
        /// Defaults to true, like CanHtmlShowInCompatibilityMode, and shares its Parties group, raw
        /// privilege value 34 and trailing arguments.
        /// </summary>
        public static readonly DBAppSetting<Boolean> CompatibilityModeShowButton = new DBAppSetting<Boolean>("CompatibilityModeShowButton",
                                                                                                            true,
                                                                                                            "This setting causes F2 to attempt to guess when an e-mail isn't displayed properly and offer to switch to \"compatibility mode\" for e-mails using a graphical overlay in the HTML previewer (see the description for \"CanHtmlShowInCompatibilityMode\").",
                                                                                                            34,
                                                                                                            DBAppSettingGroupEnum.Parties,
                                                                                                            DBAppSettingFlagEnum.ClientSetting,
                                                                                                            false, null, AppSetting.TrimSetting.EnableTrim, false, false, false);

        /// <summary>
        /// The default array holds two extensions, each written with its leading dot.
        /// </summary>
        public static readonly DBAppSetting<String[]> WebBrowserBlockFileExtensions = new DBAppSetting<String[]>("WebBrowserBlockFileExtensions",
                                                                                                                  new[] { ".svg", ".svgz" },
                                                                                                                  "Block requests for resources with the given file extensions from WebBrowser controls (including html/mail preview and dossier document editor).",
                                                                                                          34,
                                                                                                          DBAppSettingGroupEnum.Parties,
                                                                                                          DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// NumberStyles.Any allows every style except AllowHexSpecifier: surrounding whitespace,
        /// leading or trailing sign, parentheses, thousands separators, decimal point, exponent and
        /// currency symbol. Under a culture using comma grouping, "(1,234)" therefore parses as
        /// -1234.
        /// </summary>
        public static readonly DBAppSetting<NumberStyles>            IntNumberStyle      = new DBAppSetting<NumberStyles>           ("IntNumberStyle",     NumberStyles.Any,      "Number style for parsing integer numbers (see .NET System.Globalization.NumberStyles)",                                                                                      36, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting, false, null, AppSetting.TrimSetting.EnableTrim, false, false, false);
        /// <summary>
        /// "D" writes integers as plain digits with a leading minus and no group separators. For
        /// example, -1234 becomes "-1234".
        /// </summary>
        public static readonly DBAppSetting<string>                  IntFormat           = new DBAppSetting<string>                 ("IntFormat",          "D",                   "Display format for integer numbers (see .NET Standard Numeric Format Strings)",                                                                                             36, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting, false, null, AppSetting.TrimSetting.EnableTrim, false, false, false);
        /// <summary>
        /// The same permissive Any style applies to decimals, so exponent text such as "1.5E3" is
        /// accepted and yields 1500.
        /// </summary>
        public static readonly DBAppSetting<NumberStyles>            DecimalNumberStyle  = new DBAppSetting<NumberStyles>           ("DecimalNumberStyle", NumberStyles.Any,      "Number style for parsing decimal numbers (see .NET System.Globalization.NumberStyles)",                                                                                     36, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting, false, null, AppSetting.TrimSetting.EnableTrim, false, false, false);
        /// <summary>
        /// "N" adds group separators and the culture's default fractional digit count; in the
        /// invariant culture, 1234.5 becomes "1,234.50". Unlike the number-style entries, this one
        /// uses the overload that takes FormatConverter and list-wrapped privilege, group and flag.
        /// </summary>
        public static readonly DBAppSetting<string,string>           DecimalFormat       = new DBAppSetting<string,string>          ("DecimalFormat",      FormatConverter,       "N",                                                                                                       "Display format for decimal numbers (see .NET Standard Numeric Format Strings)",  new List<Int32>() { 36 }, new List<DBAppSettingGroupEnum>() { DBAppSettingGroupEnum.General }, new List<DBAppSettingFlagEnum>() { DBAppSettingFlagEnum.ClientSetting });
        public static readonly DBAppSetting<NumberStyles>            DoubleNumberStyle   = new DBAppSetting<NumberStyles>           ("DoubleNumberStyle",  NumberStyles.Any,      "Number style for parsing double numbers (see .NET System.Globalization.NumberStyles)",                                                                                      36, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting, false, null, AppSetting.TrimSetting.EnableTrim, false, false, false);
        /// <summary>
        /// The default is "0." followed by 300 '#', which keeps at least one integer digit and up
        /// to 300 fractional digits with trailing zeros dropped. So 2.0 becomes "2", 0.125 becomes
        /// "0.125", and 1234.5 becomes "1234.5" without group separators. It is the same pattern
        /// FormatConverter returns for "G".
        /// </summary>
        public static readonly DBAppSetting<string,string>           DoubleFormat        = new DBAppSetting<string,string>          ("DoubleFormat",       FormatConverter,       "0." + new string('#', 300),                                                               "Display format for double numbers (see .NET Standard Numeric Format Strings)", new List<Int32>() { 36 }, new List<DBAppSettingGroupEnum>() { DBAppSettingGroupEnum.General }, new List<DBAppSettingFlagEnum>() { DBAppSettingFlagEnum.ClientSetting });

        /// <summary>
        /// Builds one " - Name" line per value that Enum.GetValues returns, each ending in the
        /// platform newline. An enum with members A and B gives " - A", newline, " - B", newline.
        /// An enum with no members gives the empty string. Inside this class it is called only from
        /// the two beta field initializers, so it runs during type initialization; a non-enum type
        /// makes Enum.GetValues throw.
        /// </summary>
        private static String GetTextualRepresentationForBetaFlags(Type betaFlagEnumType)
        {
            var str = "";
            foreach (var value in Enum.GetValues(betaFlagEnumType))
            {
                str += $" - {value}{Environment.NewLine}";
            }
            return str;
        }

        /// <summary>
        /// Starts from the empty flag set and ORs in each configured name that Enum.TryParse
        /// accepts; unparseable names are skipped, not thrown. For the configured list {"A",
        /// "Bogus", "B"} the result is A | B. The overload used is case-sensitive, so "a" does not
        /// match A. Numeric text such as "3" also parses and sets those bits. The result is 0 when
        /// BetaMode is false or the list is null.
        /// </summary>
        public static GeneralBetaFlags EnabledUserIndependentBetaFlags()
        {
            GeneralBetaFlags flags = 0;
            if (BetaMode && UserIndependentBetaFlags?.Value != null)
            {
                foreach (var flag in UserIndependentBetaFlags.Value)
                {
                    if (Enum.TryParse(flag, out GeneralBetaFlags parsedFlag)) flags |= parsedFlag;
                }
            }
            return flags;
        }

        /// <summary>
        /// Walks each dictionary entry; an entry adds its flag when its login array holds the exact
        /// string "*" or holds login under ordinal case-insensitive comparison. With X mapped to
        /// ["*"] and Y mapped to ["ab", "cd"], login "AB" gets X | Y and login "ef" gets only X.
        /// Keys go through a case-sensitive TryParse, so a key not spelled like a BetaFlags member
        /// adds nothing. With BetaMode off, the result is 0.
        /// </summary>
        public static BetaFlags EnabledBetaFlagsForUser(String login)
        {
            BetaFlags flags = 0;
            if (BetaMode && UsersWithBetaFlags?.Value != null)
            {
                foreach (var betaFlagWithUsers in UsersWithBetaFlags.Value)
                {
                    if (betaFlagWithUsers.Value.Contains("*") || betaFlagWithUsers.Value.Contains(login, StringComparer.OrdinalIgnoreCase))
                    {
                        if (Enum.TryParse(betaFlagWithUsers.Key, out BetaFlags parsedFlag)) flags |= parsedFlag;
                    }
                }
            }
            return flags;
        }

        /// <summary>
        /// Maps exactly "G" to "0." plus 300 '#' and returns every other string unchanged,
        /// including null and lowercase "g". It is handed to DecimalFormat and DoubleFormat, so
        /// configuring "G" on either maps to the same pattern as DoubleFormat's default.
        /// </summary>
        private static String FormatConverter(String f)
        {
            if (f == "G") return ("0." + new string('#', 300));
            else return f;
        }

        /// <summary>
        /// Checks HasSpecialAdvisors first, so a null or empty list returns false before Value is
        /// enumerated. Null entries are skipped, and matching uses the current culture ignoring
        /// case, not the ordinal comparison in EnabledBetaFlagsForUser. There is no "*" wildcard
        /// here: "*" matches only a login that is literally "*".
        /// </summary>
        public static Boolean IsSpecialAdvisor(String login) => HasSpecialAdvisors && SpecialAdvisorLogins.Value.Any(a => a != null && a.Equals(login, StringComparison.CurrentCultureIgnoreCase));
        
        /// <summary>
        /// True only when the setting object and its Value are non-null and the array has at least
        /// one entry. An array holding just null still counts as having advisors, though
        /// IsSpecialAdvisor then matches nothing.
        /// </summary>
        public static Boolean HasSpecialAdvisors
        {
            get { return (SpecialAdvisorLogins != null && SpecialAdvisorLogins.Value != null && SpecialAdvisorLogins.Value.Length > 0); }
        }

        /// <summary>
        /// Declared after IsSpecialAdvisor and HasSpecialAdvisors, which read it only when invoked,
        /// after type initialization has assigned it. The null default makes both return false.
        /// </summary>
        public static readonly DBAppSetting<String[]> SpecialAdvisorLogins = new DBAppSetting<String[]>("SpecialAdvisorLogins", null, "Comma-separated list of user logins, e.g. abc, xyz",
                                                                                                      34 , new List<DBAppSettingGroupEnum>() { DBAppSettingGroupEnum.General }, DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// Returns false when the list is null or empty; otherwise true if it holds the exact entry
        /// "*" or a non-null entry equal to login under current-culture case-insensitive
        /// comparison. A null login can only match through "*". With this list's null default,
        /// every login gets false until a list is configured.
        /// </summary>
        public static Boolean IgnoreRenderThreadFailure(String login) => Ignore_RENDERTHREADFAILURE_Logins?.Value != null && (Ignore_RENDERTHREADFAILURE_Logins.Value.Contains("*") || Ignore_RENDERTHREADFAILURE_Logins.Value.Any(a => a != null && a.Equals(login, StringComparison.CurrentCultureIgnoreCase)));

        /// <summary>
        /// Follows the same rule as IgnoreRenderThreadFailure, but this list defaults to a single
        /// "*", so with the default every login gets true. Configuring ["abc"] narrows it to "abc"
        /// and its case variants such as "ABC".
        /// </summary>
        public static Boolean IgnoreGlowWindowUpdateException(String login) => Ignore_GlowWindowUpdateException_Logins?.Value != null && (Ignore_GlowWindowUpdateException_Logins.Value.Contains("*") || Ignore_GlowWindowUpdateException_Logins.Value.Any(a => a != null && a.Equals(login, StringComparison.CurrentCultureIgnoreCase)));

        /// <summary>
        /// Follows the same rule again, and its list also defaults to "*", so with the default
        /// every login returns true, even a null one.
        /// </summary>
        public static Boolean IgnoreAutomationPeerInvalidHandleException(String login) => Ignore_AutomationPeerInvalidHandleException_Logins?.Value != null && (Ignore_AutomationPeerInvalidHandleException_Logins.Value.Contains("*") || Ignore_AutomationPeerInvalidHandleException_Logins.Value.Any(a => a != null && a.Equals(login, StringComparison.CurrentCultureIgnoreCase)));


        /// <summary>
        /// Passes privilege, groups and flag by name and uses the Empty flag, so unlike most
        /// entries here it carries no ClientSetting flag. The interpolation in the description only
        /// inserts platform newlines.
        /// </summary>
        public static readonly DBAppSetting<bool> OutOfOfficeSyncEnabled = new DBAppSetting<bool>("OutOfOfficeSyncEnabled",
                                                                                                  false,
                                                                                                  $"If enabled changes to out of office settings will be sent to Microsoft Exchange.{Environment.NewLine}{Environment.NewLine}Related appsettings to be specified for QueueHandlerService:{Environment.NewLine}TransportProvider=EWS, TransportEndpoint, TransportLogin, TransportPassword and UseEwsImpersonation.",
                                                                                                  privilege: 35,
                                                                                                  groups: new List<DBAppSettingGroupEnum>{ DBAppSettingGroupEnum.General },
                                                                                                  flag: DBAppSettingFlagEnum.Empty);

        /// <summary>
        /// Defaults to the empty string and carries the Empty flag instead of ClientSetting. Its
        /// trailing arguments are false, null, trimming enabled and a final true, a shorter tail
        /// than the entries that end with three false values.
        /// </summary>
        public static readonly DBAppSetting<String> CryptographicPepper = new DBAppSetting<String>("CryptographicPepper",
                                                                                                  string.Empty,
                                                                                                  "A pepper added to hashes of session IDs sent to clients to prevent brute-force attacks to discover the session ID of other clients for use in session hijacking. Don't set to use default value! The factory-provided value should only be changed if it has been compromised.",
                                                                                                  privilege: (int)DBAppSettingPrivileges.PrivaViaSuperSetter, // Don't want users changing this in F2 settings.
                                                                                                  groups: new List<DBAppSettingGroupEnum>{ DBAppSettingGroupEnum.General },
                                                                                                  flag: DBAppSettingFlagEnum.Empty,
                                                                                                  false, null, AppSetting.TrimSetting.EnableTrim, true);
        
        
        /// <summary>
        /// These three login lists are declared after the Ignore methods that read them. Since
        /// those methods access the fields only when called, after type initialization, the
        /// declaration order does not matter.
        /// </summary>
        public static readonly DBAppSetting<String[]> Ignore_RENDERTHREADFAILURE_Logins = new DBAppSetting<String[]>("Ignore_RENDERTHREADFAILURE_Logins", null, "Comma-separated list of user logins, e.g. abc, xyz to ignore COMException - UCEERR_RENDERTHREADFAILURE (Exception from HRESULT: 0x88980406)",
                                                                                                      34 , new List<DBAppSettingGroupEnum>() { DBAppSettingGroupEnum.General }, DBAppSettingFlagEnum.ClientSetting);

        public static readonly DBAppSetting<String[]> Ignore_GlowWindowUpdateException_Logins = new DBAppSetting<String[]>("Ignore_GlowWindowUpdateException_Logins", new[] {"*"}, "Comma-separated list of user logins, e.g. abc, xyz to ignore ArgumentException - E_INVALIDARG",
                                                                                                      34 , new List<DBAppSettingGroupEnum>() { DBAppSettingGroupEnum.General }, DBAppSettingFlagEnum.ClientSetting);

        public static readonly DBAppSetting<String[]> Ignore_AutomationPeerInvalidHandleException_Logins = new DBAppSetting<String[]>("Ignore_AutomationPeerInvalidHandleException_Logins", new[] { "*" }, "Comma-separated list of user logins, e.g. abc, xyz to ignore Win32Exception: Invalid window handle",
                                                                                                      34 , new List<DBAppSettingGroupEnum>() { DBAppSettingGroupEnum.General }, DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// These three task-management entries carry the Empty flag, so none is marked
        /// ClientSetting, and all pass the raw privilege value 34; the inline marker only labels
        /// that argument.
        /// </summary>
        public static readonly DBAppSetting<bool>                         UseOldEnumHandling             = new DBAppSetting<bool>                        ("UseOldEnumHandling",             false                    , "This setting determines how the type checking of enumerations are handled. The default setting 'false' is the new and correct way. It should only be set to 'true' if compatibility issues are encountered with old task guides."                                                                       , /* PrivilegeList */ 34 ,       DBAppSettingGroupEnum.TaskManagement,                                          DBAppSettingFlagEnum.Empty);
        public static readonly DBAppSetting<bool>                         UseOldDisplayFieldStyle        = new DBAppSetting<bool>                        ("UseOldDisplayFieldStyle",        false                    , "This setting determines how task guide DisplayFields are rendered. If 'true' DisplayFields are rendered like DataFields. If 'false' DisplayFields are rendered like fields in the side bar."                                                                                                  , /* PrivilegeList */ 34 ,       DBAppSettingGroupEnum.TaskManagement,                                          DBAppSettingFlagEnum.Empty);
        public static readonly DBAppSetting<VerticalContentAlignment>     GridContentVerticalAlignment   = new DBAppSetting<VerticalContentAlignment>  ("GridContentVerticalAlignment",   VerticalContentAlignment.Top , "This setting determins how task guide grids align their contents, vertically."                                                                                                                                            , /* PrivilegeList */ 34 ,       DBAppSettingGroupEnum.TaskManagement,                                          DBAppSettingFlagEnum.Empty);

        /// <summary>
        /// Uses raw privilege 35, as OutOfOfficeSyncEnabled does, rather than the 34 of most client
        /// entries, and defaults to LinkOrCopy.Link.
        /// </summary>
        public static readonly DBAppSetting<LinkOrCopy> DragDropToWinBehavior  = new DBAppSetting<LinkOrCopy>("DragDropToWinBehavior",  LinkOrCopy.Link, "This setting determines if making drag/drop from the F2 client results in a Link or Copy action", /* PrivilegeList */ 35 , DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting);

        // Used by F2 installation scripts.
        public static readonly DBAppSetting<String> ApplicationServerURL      = new DBAppSetting<String>("ApplicationServerURL", null,      "URL to the F2 website on the application server. Handled by the F2 installation scripts, do no modify.", DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting);  // URL
        /// <summary>
        /// Like ApplicationServerURL, this and MobileServerURL default to null and use the enum
        /// privilege with the single-flag overload.
        /// </summary>
        public static readonly DBAppSetting<String> IntegrationServerURL      = new DBAppSetting<String>("IntegrationServerURL", null,      "URL to the F2 website on the integration server. Handled by the F2 installation scripts, do no modify.", DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting);  // URL
        public static readonly DBAppSetting<String> MobileServerURL           = new DBAppSetting<String>("MobileServerURL", null,           "URL to the F2 website on the mobile server. Handled by the F2 installation scripts, do no modify.", DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting);  // URL

        /// <summary>
        /// The doubled braces are escapes in the interpolated string, so the stored default
        /// contains literal {0} and {1} placeholders for a later composite-format fill with
        /// language and major version. A single-brace hole here would instead be evaluated once
        /// during type initialization.
        /// </summary>
        public static readonly DBAppSetting<String> DocumentationSiteUrl                         = new DBAppSetting<String>("DocumentationSiteUrl",                         $"https://docs.manuals.example/{{0}}/f2/{{1}}/", $"URL to the documentation site containing the manuals. 0: Language, 1: F2 major version",                              DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting); // URL
        /// <summary>
        /// Defaults to null. This class only declares this entry and
        /// OffHoursDocumentationSiteUrlPostfix; it does not itself combine them or pick one over
        /// the other.
        /// </summary>
        public static readonly DBAppSetting<String> OffHoursDocumentationSiteUrl                 = new DBAppSetting<String>("OffHoursDocumentationSiteUrl",                 null,                                       $"Absolute URL to the documentation site for off hours. 0: Language, 1: F2 major version. If set, this overrides the value in the setting 'OffHoursDocumentationSiteUrlPostfix'", DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting); // URL
        /// <summary>
        /// The $ prefix has no holes, so the default is the plain text "working-hours".
        /// </summary>
        public static readonly DBAppSetting<String> OffHoursDocumentationSiteUrlPostfix          = new DBAppSetting<String>("OffHoursDocumentationSiteUrlPostfix",          $"working-hours",                           $"URL-postfix to the documentation site for off hours. String to be appended to 'DocumentationSiteUrl' setting. This setting is overriden by the setting 'OffHoursDocumentationSiteUrl' if that is set", DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting); // URL
    }
}
