/*
 * Holds the list member names Append, Delete and Update as string constants.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared;

public static class F2ScriptListMembers
{
    public const string Append = "Append";
    public const string Delete = "Delete";
    public const string Update = "Update";
}
