/*
 * Date namespace: its read-only EmptyValue member is typed as the date type.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;

public class F2ScriptDateNamespaceType : F2ScriptTypeNamespaceBase
{
    public override string Name => "date_namespace";
    public override ExpressionType ItemType => ExpressionType.DateType;
}
