/*
 * Holds one action member name, Execute, valued as its identifier.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Shared;

public static class F2ScriptActionMembers
{
    public const string Execute = "Execute";
}
