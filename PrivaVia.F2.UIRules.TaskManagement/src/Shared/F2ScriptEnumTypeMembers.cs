/*
 * Holds three string constants, Name, Items and Item, each equal to its identifier.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared
{
    public static class F2ScriptEnumTypeMembers
    {
        public const string Name = "Name";
        public const string Items = "Items";
        public const string Item = "Item";
    }
}
