/*
 * Namespace for one set type, whose EmptyValue member has that set type.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;

public class F2ScriptSetNamespaceType : F2ScriptTypeNamespaceBase
{
    /// <summary>
    /// The set type's name plus _namespace, e.g. a set named Flags gives Flags_namespace.
    /// </summary>
    public override string Name => $"{this.EnumSetType.Name}_namespace";

    public SetType EnumSetType { get; }

    public override ExpressionType ItemType => EnumSetType;

    public F2ScriptSetNamespaceType(SetType enumSetType)
    {
        EnumSetType = enumSetType;
    }
}
