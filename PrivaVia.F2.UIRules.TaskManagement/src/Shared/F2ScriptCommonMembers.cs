/*
 * Member-name constants not tied to one object type; EmptyValue matches the namespace member name.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared;

public static class F2ScriptCommonMembers
{
    public const string Empty = "Empty";
    public const string EmptyValue = "EmptyValue";
}
