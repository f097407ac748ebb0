/*
 * Holds the paired member names CompleteTask and UncompleteTask as string constants.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Shared;

public static class F2ScriptTaskMembers
{
    public const string CompleteTask = "CompleteTask";
    public const string UncompleteTask = "UncompleteTask";
}
