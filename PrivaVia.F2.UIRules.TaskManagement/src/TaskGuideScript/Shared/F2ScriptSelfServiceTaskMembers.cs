/*
 * Holds one member name, DeleteReplyLink, valued exactly as its identifier.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Shared;

public static class F2ScriptSelfServiceTaskMembers
{
    public const string DeleteReplyLink = "DeleteReplyLink";
}
