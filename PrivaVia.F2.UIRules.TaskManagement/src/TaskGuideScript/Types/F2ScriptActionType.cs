/*
 * Script type of a single action. Its only member is Execute, typed as the shared parameterless
 * void method.
 */
using System.Collections.Generic;
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;

public class F2ScriptActionType : ExpressionType, ITypeMemberAccess, IEquatable<F2ScriptActionType>
{
    /// <summary>
    /// Static and shared by every instance. Execute is read once here, so all lookups get the same
    /// EmptyVoidMethod object.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, ExpressionType> Members =
        new Dictionary<string, ExpressionType>
        {
            ["Execute"] = Execute,
        };

    public string Name => "Action";

    public static StandardInvokableType Execute => F2ScriptTaskGuideScriptTypes.EmptyVoidMethod;

    public F2ScriptActionType() : base(TypeId.ScriptType)
    {}

    public bool MemberAccessible(string member) => Members.ContainsKey(member);

    /// <summary>
    /// The indexer throws KeyNotFoundException for names other than Execute, so callers check
    /// MemberAccessible first.
    /// </summary>
    public ExpressionType MemberType(string member) => Members[member];

    /// <summary>
    /// All action types are interchangeable: Equals is always true, and the hash depends on the
    /// class alone.
    /// </summary>
    public bool Equals(F2ScriptActionType other) => true;

    public override bool Equals(object obj) => this.CastEquals(obj);

    public override int GetHashCode() => typeof(F2ScriptActionType).GetHashCode();
}
