/*
 * Script type for a task that carries a named set of actions. It adds one Actions member, typed as
 * F2ScriptActionsType built from the same task name, and passes every other member query to
 * F2ScriptTaskType.
 */
using System.Collections.Generic;
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;

public class F2ScriptActionTaskType : F2ScriptTaskType, IEquatable<F2ScriptActionTaskType>
{
    private string TaskName
    {
        get;
    }

    public override string Name => "ActionTask";

    public F2ScriptActionsType Actions { get; }

    public F2ScriptActionTaskType(string task, IEnumerable<string> actions)
    {
        TaskName = task;
        Actions = new F2ScriptActionsType(task, actions);
    }

    /// <summary>
    /// Leaves Actions null, so MemberType("Actions") then returns null.
    /// </summary>
    public F2ScriptActionTaskType()
    {
        TaskName = null;
        Actions = null;
    }

    public override bool MemberAccessible(string member) =>
        Equals(member, "Actions") || base.MemberAccessible(member);

    public override ExpressionType MemberType(string member)
    {
        switch (member)
        {
            case "Actions":
                return Actions;
            default:
                return base.MemberType(member);
        }
    }
    /// <summary>
    /// Identity is the task name only, so two instances for the same task with different action
    /// lists are equal. GetHashCode follows the same rule, and a null name hashes to 0.
    /// </summary>
    public bool Equals(F2ScriptActionTaskType other) => Equals(this.TaskName, other.TaskName);

    public override bool Equals(object obj) => this.CastEquals(obj);

    public override int GetHashCode() => TaskName?.GetHashCode() ?? 0;
}
