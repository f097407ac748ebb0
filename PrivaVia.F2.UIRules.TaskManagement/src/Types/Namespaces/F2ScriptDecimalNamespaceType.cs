/*
 * Decimal namespace: exposes a read-only EmptyValue member typed as the decimal type.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;

public class F2ScriptDecimalNamespaceType : F2ScriptTypeNamespaceBase
{
    public override string Name => "decimal_namespace";
    public override ExpressionType ItemType => ExpressionType.DecimalType;
}
