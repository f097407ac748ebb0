/*
 * Script type for a task whose two members, CompleteTask and UncompleteTask, are both the same
 * argument-less void method type. The virtual accessors read a static name table, and subclasses
 * may override them.
 */
using System.Collections.Generic;
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;

/// <summary>
/// Base task type with CompleteTask and UncompleteTask.
/// </summary>
public class F2ScriptTaskType : ExpressionType, ITypeMemberAccess, IEquatable<F2ScriptTaskType>
{
    /// <summary>
    /// The static initialiser reads both properties below, so EmptyVoidMethod must already be set.
    /// The table is protected so subclasses can reuse it.
    /// </summary>
    protected static readonly IReadOnlyDictionary<string, ExpressionType> Members =
        new Dictionary<string, ExpressionType>
        {
            ["CompleteTask"] = CompleteTask,
            ["UncompleteTask"] = UncompleteTask,
        };

    public virtual string Name => "Task";

    public static StandardInvokableType CompleteTask => F2ScriptTaskGuideScriptTypes.EmptyVoidMethod;
    public static StandardInvokableType UncompleteTask => F2ScriptTaskGuideScriptTypes.EmptyVoidMethod;

    public F2ScriptTaskType()  : base(TypeId.ScriptType)
    {}

    public virtual bool MemberAccessible(string member) => Members.ContainsKey(member);

    /// <summary>
    /// Throws KeyNotFoundException for a name missing from Members, so check MemberAccessible
    /// first.
    /// </summary>
    public virtual ExpressionType MemberType(string member) => Members[member];

    /// <summary>
    /// True only when other is exactly this base type, not a subclass, whatever the type of this.
    /// </summary>
    public bool Equals(F2ScriptTaskType other) => Equals(other.GetType(), typeof(F2ScriptTaskType));

    public override bool Equals(object obj) => this.CastEquals(obj);

    /// <summary>
    /// A constant per type, so every instance that Equals accepts hashes the same.
    /// </summary>
    public override int GetHashCode() => typeof(F2ScriptTaskType).GetHashCode();
}
