/*
 * Groups three string constants whose values match their own identifiers exactly.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared
{
    public static class F2ScriptEnumMembers
    {
        public const string Id = "Id";
        public const string Code = "Code";
        public const string Title = "Title";
    }
}
