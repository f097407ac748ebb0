/*
 * Member names of a single enumeration item: its value and its title.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared;

public static class F2ScriptEnumItemMembers
{
    public const string Value = "Value";
    public const string Title = "Title";
}
