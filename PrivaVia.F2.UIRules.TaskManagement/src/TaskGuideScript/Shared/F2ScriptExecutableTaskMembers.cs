/*
 * Holds one member name, ExecuteTask, valued exactly as its identifier.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Shared;

public static class F2ScriptExecutableTaskMembers
{
    public const string ExecuteTask = "ExecuteTask";
}
