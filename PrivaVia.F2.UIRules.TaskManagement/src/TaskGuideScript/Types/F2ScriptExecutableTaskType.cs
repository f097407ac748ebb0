/*
 * Base for task types that can be run. It extends the base task member table with ExecuteTask and
 * answers member queries from that merged table.
 */
using System.Collections.Generic;
using PrivaVia.Collections.Dictionary;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;

public abstract class F2ScriptExecutableTaskType : F2ScriptTaskType
{
    protected static readonly IReadOnlyDictionary<string, ExpressionType> LocalMembers =
        new Dictionary<string, ExpressionType>
        {
            ["ExecuteTask"] = ExecuteTask,
        };

    /// <summary>
    /// This must stay below LocalMembers, because static initializers run in textual order. Moving
    /// it up would hand a null scope to AddScope.
    /// </summary>
    protected static readonly IReadOnlyDictionary<string, ExpressionType> Members =
        F2ScriptTaskType.Members.AddScope(LocalMembers);

    public abstract override string Name
    {
        get;
    }

    public static StandardInvokableType ExecuteTask => F2ScriptTaskGuideScriptTypes.EmptyVoidMethod;

    public override bool MemberAccessible(string member) => Members.ContainsKey(member);

    /// <summary>
    /// The indexer throws KeyNotFoundException for names outside the merged table.
    /// </summary>
    public override ExpressionType MemberType(string member) => Members[member];
}
