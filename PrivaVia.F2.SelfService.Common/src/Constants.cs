/*
 * Shared constants: schema namespaces, a reserved geo panel property name, and length limits for
 * identifiers, field names, file names and field info. It also holds built-in property names,
 * parent naming and the phone login provider name.
 */
namespace PrivaVia.F2.SelfService.Common
{
    public class Constants
    {
        public const string F2ExtensionNamespace = "http://privavia.com/f2extension-generator/schema/";
        public const string F2MyCasesNamespace = "http://privavia.com/f2mycases-generator/schema/";

        /// <summary>
        /// A static field, not a const, so it can be assigned at runtime.
        /// </summary>
        public static string SharedTypesNamespace = string.Empty;

        public const string GeoPanelPropertyName = "__GEOPANEL__";

        public const int DefaultMaxFieldInfoLength = 5000;

        public const int MaxIdentifierLength = 200;

        public const int MaxFieldNameLength = 1023;

        public const int MaxFileNameLength = 255;

        public const string Builtin_ExtensionId = "Builtin_ExtensionId";
        public const string Builtin_Identity    = "Builtin_Identity";

        public const string ParentProperty = "Parent";
        public const string ParentName = "__ParentName";

        public static readonly string PhoneIdentityProvider = "PhoneLogin";
    }
}
