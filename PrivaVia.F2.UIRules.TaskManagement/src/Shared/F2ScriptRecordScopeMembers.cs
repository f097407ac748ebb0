/*
 * Four string constants for record scope members, each valued exactly as its identifier.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared;

public static class F2ScriptRecordScopeMembers
{
    public const string ListName = "ListName";
    public const string Index = "Index";
    public const string CurrentList = "CurrentList";
    public const string CurrentRecord = "CurrentRecord";
}
