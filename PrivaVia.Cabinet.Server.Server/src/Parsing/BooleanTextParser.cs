/*
 * Evaluates a short text expression from a dialog definition to a yes/no answer about the current
 * user and system settings. ParseAndEvaluateBooleanAttribute lowercases the text and splits it on
 * " or " into alternatives. It hands each alternative, either a bare key or a "key:value" pair, to
 * EvaluateBooleanAttribute, which dispatches on the key to a user, privilege, role, license or DB
 * app setting check. The first alternative that succeeds makes the result true, and an alternative
 * with the wrong number of colons ends evaluation with the caller's failure value.
 * BooleanTextParserSymbols supplies the keywords, separators and the comma-list splitter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.License;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using PrivaVia.Functional;
using PrivaVia.Log;

namespace PrivaVia.Cabinet.Server.Server.Parsing
{
    public class BooleanTextParser
    {
        /// <summary>
        /// Resolved from the container on every access, so each evaluation reads the user context
        /// current at that moment rather than one captured at construction.
        /// </summary>
        protected static ICurrentUserInformation CurrentUserInformation => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
        protected static EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;
        private static ILicenseService LicenseService => ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>();
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BooleanTextParser));
        private DBAppSettingsService DBAppSettingsService { get; }

        public BooleanTextParser()
        {
            DBAppSettingsService = new DBAppSettingsService();
        }

        /// <summary>
        /// For isVisible, an element with no expression is shown (absentValue true) and a malformed
        /// expression hides it (failedValue false).
        /// </summary>
        public bool ParseAndEvaluateIsVisible(string isVisible, ElementType type, string fieldName, int? partyDocId)
            => ParseAndEvaluateBooleanAttribute(isVisible, "isVisible", type, fieldName, true, false, partyDocId);

        /// <summary>
        /// Example: "hasRole:Admin,Editor or isCurrentUser" becomes "hasrole:admin,editor" and
        /// "iscurrentuser". The first is split at the colon and passes if the user has either role;
        /// otherwise the second compares partyDocId with the current user id. Because the whole
        /// string is lowercased, role, license and setting names also reach their checks in lower
        /// case.
        /// </summary>
        public bool ParseAndEvaluateBooleanAttribute(string argument, string attributeName, ElementType type, string fieldName, bool absentValue, bool failedValue, int? partyDocId)
        {
            if (argument.IsNullOrEmpty()) return absentValue;

            // The separator includes its surrounding spaces, so "or" inside a word is not a split
            // point; empty pieces are dropped.
            var dependencies = argument.ToLower().Split(new[] { BooleanTextParserSymbols.DependencyORSeparator }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var dependency in dependencies)
            {
                CanResult evaluation = false;
                var containsComponents = dependency.Contains(BooleanTextParserSymbols.AttributePrefixSeparator);

                if (containsComponents)
                {
                    // A malformed alternative stops the loop at once, even if a later alternative
                    // would have passed; every earlier one has already failed by this point.
                    if (!ParseDependency(dependency, out evaluation)) return failedValue;
                }
                else evaluation = EvaluateBooleanAttribute(dependency, null, partyDocId);

                if (evaluation) return true;

                // A failed alternative is only logged at debug level, and evaluation moves on to
                // the next one.
                Logger.Debug($"{evaluation.Message} {GetAttributeCouldNotBeEvaluatedMessage(type, fieldName)}");
            }

            return false;

            bool ParseDependency(string dep, out CanResult ev)
            {
                var components = dep.Split(BooleanTextParserSymbols.AttributePrefixSeparator);

                if (!AttributeArgumentHasCorrectLength(components, attributeName, type, fieldName))
                {
                    ev = null;
                    return false;
                }

                ev = EvaluateBooleanAttribute(components[0], components[1], partyDocId);
                return true;
            }
        }

        /// <summary>
        /// value is null when the alternative had no colon.
        /// </summary>
        private CanResult EvaluateBooleanAttribute(string key, string value, int? partyDocId)
        {
            var keyTrimAndToLower = key.Trim().ToLower();
            var valueTrim = value?.Trim();

            // iscurrentuser is true when partyDocId equals the current user id, and a null
            // partyDocId never matches. hasprivilege, hasrole and haslicense pass if any listed
            // name passes. dbappsettingistrue takes the first successful setting result, or else
            // the first result produced. Any other key yields a failure naming it.
            return keyTrimAndToLower switch
            {
                BooleanTextParserSymbols.IsCurrentUserPrefix => partyDocId == CurrentUserInformation.CurrentUserId,
                BooleanTextParserSymbols.HasPrivilegePrefix => HasAnyPrivilege(valueTrim),
                BooleanTextParserSymbols.HasRolePrefix => valueTrim.SplitByListORSeparator().Any(CurrentUserInfo.HasRole),
                BooleanTextParserSymbols.HasLicenseAttributePrefix => valueTrim
                    .SplitByListORSeparator()
                    .ToArray()
                    .Apply(CheckLicenses),
                BooleanTextParserSymbols.DBAppSettingIsTrueAttributePrefix => valueTrim
                    .SplitByListORSeparator()
                    .ToArray()
                    .Apply(CheckDBAppSetting)
                    .Apply(results => results.FirstOrDefault(result => result.Can) ?? results.First()),
                _ => CanResult.Failure($"The key '{key}' is not a valid option.")
            };

            // Any stops at the first privilege the user holds, so an unknown name listed after it
            // is never parsed. An unknown name met earlier makes Enum.Parse throw
            // ArgumentException, which turns the whole check into a failure quoting the full list.
            // Names match case-insensitively.
            CanResult HasAnyPrivilege(string privileges)
            {
                try
                {
                    return privileges.SplitByListORSeparator().Any(privilege => CurrentUserInfo.HasUserPrivilege((PrivilegeTypeType)Enum.Parse(typeof(PrivilegeTypeType), privilege, ignoreCase: true)));
                }
                catch (ArgumentException)
                {
                    return CanResult.Failure($"'{privileges}' does not match the name of a {nameof(PrivilegeTypeType)}.");
                }
            }
        }

        /// <summary>
        /// Returns null for element types other than Tab, Section and DataField, so the log text
        /// then ends without the suffix. The suffix begins with a space to follow the identifier
        /// phrase.
        /// </summary>
        private static string GetAttributeCouldNotBeEvaluatedMessage(ElementType type, string identifier)
        {
            var defaultValueMessage = " will apply the default value for the attribute.";

            return type switch
            {
                ElementType.Tab => $"The Tab with Title '{identifier}'" + defaultValueMessage,
                ElementType.Section => $"The Section with Title '{identifier}'" + defaultValueMessage,
                ElementType.DataField => $"The DataField with Name '{identifier}'" + defaultValueMessage,
                _ => null
            };
        }

        private static bool AttributeArgumentHasCorrectLength(string[] components, string attributeName, ElementType type, string fieldName)
        {
            var hasCorrectLength = components.Length == 2;
            if (!hasCorrectLength)
                Logger.Warn($"The value of '{attributeName}' could not be parsed. " + GetAttributeCouldNotBeEvaluatedMessage(type, fieldName));
            return hasCorrectLength;
        }

        /// <summary>
        /// Passes when at least one named license is enabled; the failure message lists every name
        /// that was checked.
        /// </summary>
        private CanResult CheckLicenses(params string[] licenseNames)
        {
            var hasAccess = licenseNames.Any(LicenseService.IsEnabledInLicense);
            if (!hasAccess) return CanResult.Failure($"The licenses '{string.Join(", ", licenseNames)}' are not set.");

            return CanResult.Success;
        }

        /// <summary>
        /// Results are produced lazily as the caller enumerates them, so the caller's
        /// FirstOrDefault stops querying settings after the first success. A key that does not
        /// exist yields its not-found failure and then still yields the outcome of
        /// IsDBAppSettingSetToTrue for the same key.
        /// </summary>
        private IEnumerable<CanResult> CheckDBAppSetting(params string[] dbAppSettingKeys)
        {
            foreach (var dbAppSettingKey in dbAppSettingKeys)
            {
                if (!DBAppSettingsService.DBAppSettingExists(dbAppSettingKey))
                    yield return CanResult.Failure($"The DBAppSetting '{dbAppSettingKey}' could not be found.");

                if (DBAppSettingsService.IsDBAppSettingSetToTrue(dbAppSettingKey))
                    yield return CanResult.Success;
                else
                    yield return CanResult.Failure($"The DBAppSetting '{dbAppSettingKey}' was not set to True.");
            }
        }
    }

    public static class BooleanTextParserSymbols
    {
        public const string ListORSeparator = ",";
        public const string DependencyORSeparator = " or ";
        public const string IsCurrentUserPrefix = "iscurrentuser";
        public const string HasPrivilegePrefix = "hasprivilege";
        public const string HasRolePrefix = "hasrole";
        public const string HasLicenseAttributePrefix = "haslicense";
        public const string DBAppSettingIsTrueAttributePrefix = "dbappsettingistrue";

        public static char AttributePrefixSeparator => ':';

        /// <summary>
        /// Splits on commas, drops empty pieces and trims the rest. "admin, editor" gives "admin"
        /// and "editor", while "a, ,b" still yields an empty string for the whitespace-only piece.
        /// </summary>
        public static IEnumerable<string> SplitByListORSeparator(this string values) => values
            .Split(new string[] { ListORSeparator }, StringSplitOptions.RemoveEmptyEntries)
            .Select(value => value.Trim());
    }
}
