/*
 * Holds three fixed identifier strings as const fields, so referencing code compiles their values
 * in directly.
 */
namespace PrivaVia.F2.UIRules.Utility
{
    public static class UIRuleConstants
    {
        public const string ParentProperty = "Parent";
        public const string ParentName = "__ParentName";
        public const string CounterProperty = "Counter";
    }
}
