/*
 * TimeSpan namespace: its read-only EmptyValue member is typed as the time span type.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;

public class F2ScriptTimeSpanNamespaceType : F2ScriptTypeNamespaceBase
{
    public override string Name => "timespan_namespace";
    public override ExpressionType ItemType => ExpressionType.TimeSpanType;
}
