/*
 * Member names used for enum management, given as Code and Type.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared;

public static class F2ScriptEnumManagementMembers
{
    public const string Code = "Code";
    public const string Type = "Type";
}
