/*
 * Integer namespace: its read-only EmptyValue member is typed as the integer type.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;

public class F2ScriptIntNamespaceType : F2ScriptTypeNamespaceBase
{
    public override string Name => "int_namespace";
    public override ExpressionType ItemType => ExpressionType.IntegerType;
}
