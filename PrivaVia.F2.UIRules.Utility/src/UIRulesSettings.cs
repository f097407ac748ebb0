using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility
{
    /// <summary>
    /// Process-wide setting shared by all callers. It is not synchronized.
    /// </summary>
    public static class UIRulesSettings
    {
        /// <summary>
        /// Specifies the culture (language and country etc.) to be used for week number calculations
        /// </summary>
        public static string WeekNumberCulture { get; set; }
    }
}
