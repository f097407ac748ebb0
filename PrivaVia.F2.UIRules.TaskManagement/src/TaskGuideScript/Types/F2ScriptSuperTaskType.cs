/*
 * Permissive task type used by F2ScriptTasksType when no task list is given. It accepts every
 * member name.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;

public class F2ScriptSuperTaskType : F2ScriptTaskType
{
    public override string Name => "Super";

    public override bool MemberAccessible(string member) => true;

    public override ExpressionType MemberType(string member)
    {
        switch (member)
        {
            case "Actions":
                return new F2ScriptActionsType();
            default:
                // Any name other than Actions is typed as a parameterless void method; Actions
                // gets an unrestricted F2ScriptActionsType.
                return F2ScriptTaskGuideScriptTypes.EmptyVoidMethod;
        }
    }
}
