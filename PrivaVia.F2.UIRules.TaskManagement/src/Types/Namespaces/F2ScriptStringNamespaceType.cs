/*
 * String namespace: its read-only EmptyValue member is typed as the string type.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;

public class F2ScriptStringNamespaceType : F2ScriptTypeNamespaceBase
{
    public override string Name => "string_namespace";
    public override ExpressionType ItemType => ExpressionType.StringType;
}
