/*
 * Script type for a task's set of actions, where each allowed action name is a member typed as
 * F2ScriptActionType. Built with a list, it accepts only those names. Built with the parameterless
 * constructor, Actions is null and it accepts any name.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;

public class F2ScriptActionsType : ExpressionType, ITypeMemberAccess, IEquatable<F2ScriptActionsType>
{
    private string TaskName { get; }

    private HashSet<string> Actions { get; }

    public string Name => "Actions";

    public F2ScriptActionsType(string taskName, IEnumerable<string> actions) : base(TypeId.ScriptType)
    {
        this.TaskName = taskName;
        // ToHashSet drops duplicate names and gives constant-time Contains; a null sequence makes
        // it throw.
        Actions = actions.ToHashSet();
    }

    public F2ScriptActionsType() : base(TypeId.ScriptType)
    {
        TaskName = null;
        Actions = null;
    }

    /// <summary>
    /// A null Actions set falls through to true, so every name is accepted.
    /// </summary>
    public bool MemberAccessible(string member) => Actions?.Contains(member) ?? true;

    public ExpressionType MemberType(string member) => new F2ScriptActionType();

    /// <summary>
    /// Equality uses only the task name, not the action set.
    /// </summary>
    public bool Equals(F2ScriptActionsType other) =>
        Equals(this.TaskName, other.TaskName);

    public override bool Equals(object obj) => this.CastEquals(obj);

    public override int GetHashCode() => TaskName?.GetHashCode() ?? 0;
}
