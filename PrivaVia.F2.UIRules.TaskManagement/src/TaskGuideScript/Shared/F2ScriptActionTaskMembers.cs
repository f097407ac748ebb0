/*
 * Holds one member name, Actions, valued exactly as its identifier.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Shared;

public static class F2ScriptActionTaskMembers
{
    public const string Actions = "Actions";
}
