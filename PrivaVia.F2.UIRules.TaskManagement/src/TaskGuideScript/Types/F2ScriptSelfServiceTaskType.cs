/*
 * Executable task type for self-service tasks. It layers DeleteReplyLink over the executable
 * member table, so scripts see the base task members, ExecuteTask and DeleteReplyLink.
 */
using System.Collections.Generic;
using PrivaVia.Collections.Dictionary;
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;

public class F2ScriptSelfServiceTaskType : F2ScriptExecutableTaskType, IEquatable<F2ScriptSelfServiceTaskType>
{
    protected static readonly IReadOnlyDictionary<string, ExpressionType> LocalMembers =
        new Dictionary<string, ExpressionType>
        {
            ["DeleteReplyLink"] = DeleteReplyLink,
        };

    /// <summary>
    /// Hides the inherited Members field. It is declared after LocalMembers because static
    /// initializers run in textual order.
    /// </summary>
    protected static readonly IReadOnlyDictionary<string, ExpressionType> Members =
        F2ScriptExecutableTaskType.Members.AddScope(LocalMembers);

    public override string Name => "SelfServiceTask";

    public static StandardInvokableType DeleteReplyLink => F2ScriptTaskGuideScriptTypes.EmptyVoidMethod;

    /// <summary>
    /// Both overrides are needed, because the inherited methods read
    /// F2ScriptExecutableTaskType.Members and would never see DeleteReplyLink.
    /// </summary>
    public override bool MemberAccessible(string member) => Members.ContainsKey(member);

    public override ExpressionType MemberType(string member) => Members[member];

    public bool Equals(F2ScriptSelfServiceTaskType other) => true;

    public override bool Equals(object obj) => this.CastEquals(obj);

    public override int GetHashCode() => typeof(F2ScriptSelfServiceTaskType).GetHashCode();
}
