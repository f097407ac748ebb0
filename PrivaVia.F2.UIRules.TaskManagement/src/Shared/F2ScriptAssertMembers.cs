/*
 * Constants for the assert object's member names, so every lookup uses one spelling.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared;

public static class F2ScriptAssertMembers
{
    public const string Fail = "Fail";
    public const string IsTrue = "IsTrue";
    public const string IsFalse = "IsFalse";
}
