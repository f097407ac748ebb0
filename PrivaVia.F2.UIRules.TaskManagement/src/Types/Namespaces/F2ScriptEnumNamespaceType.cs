/*
 * Namespace for one enumeration type, whose EmptyValue member has that enum's type.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;

public class F2ScriptEnumNamespaceType : F2ScriptTypeNamespaceBase
{
    /// <summary>
    /// Built from the enum's name, e.g. an enum named Status gives Status_namespace.
    /// </summary>
    public override string Name => $"{this.EnumType.Name}_namespace";

    public EnumerationType EnumType { get; }

    public override ExpressionType ItemType => EnumType;

    public F2ScriptEnumNamespaceType(EnumerationType enumType)
    {
        EnumType = enumType;
    }
}
