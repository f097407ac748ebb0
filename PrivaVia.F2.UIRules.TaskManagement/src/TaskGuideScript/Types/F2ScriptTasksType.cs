/*
 * Script type for the task collection, where each task name is a member typed by its
 * F2ScriptTaskType. Without a task list every name is accepted and typed as F2ScriptSuperTaskType,
 * whose own members are likewise unrestricted.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Comparison;
using PrivaVia.Linq.Framework;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;

public class F2ScriptTasksType : ExpressionType, ITypeMemberAccess, IEquatable<F2ScriptTasksType>
{
    public string Name => "Tasks";
    IReadOnlyDictionary<string, F2ScriptTaskType> Tasks { get; }

    public F2ScriptTasksType(IEnumerable<(string, F2ScriptTaskType)> tasks)  : base(TypeId.ScriptType)
    {
        // A null sequence leaves Tasks null and switches to permissive mode.
        this.Tasks = tasks?.ToDictionary();
    }

    public F2ScriptTasksType() : base(TypeId.ScriptType)
    {
        Tasks = null;
    }

    public bool MemberAccessible(string member) => Tasks?.ContainsKey(member) ?? true;
    /// <summary>
    /// With a list, an unknown name throws from the dictionary indexer.
    /// </summary>
    public ExpressionType MemberType(string member) => Tasks != null ? Tasks[member] : new F2ScriptSuperTaskType();
    /// <summary>
    /// Every instance is equal, whatever tasks it holds.
    /// </summary>
    public bool Equals(F2ScriptTasksType other) => true;
    public override bool Equals(object obj) => this.CastEquals(obj);
    public override int GetHashCode() => typeof(F2ScriptTasksType).GetHashCode();
}
