/*
 * Double namespace: its read-only EmptyValue member is typed as the double type.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;

public class F2ScriptDoubleNamespaceType : F2ScriptTypeNamespaceBase
{
    public override string Name => "double_namespace";
    public override ExpressionType ItemType => ExpressionType.DoubleType;
}
