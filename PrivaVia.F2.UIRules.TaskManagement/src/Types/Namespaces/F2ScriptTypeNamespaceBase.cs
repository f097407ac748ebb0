/*
 * Base for the per-type namespaces. Each subclass supplies a name and an item type, and this class
 * answers member queries from them.
 */
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.General;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;

public abstract class F2ScriptTypeNamespaceBase : ExpressionType,  ITypeMemberAccess
{
    public abstract string Name
    {
        get;
    }

    public abstract ExpressionType ItemType
    {
        get;
    }

    public F2ScriptTypeNamespaceBase() : base(ExpressionType.TypeId.ScriptType)
    { }

    /// <summary>
    /// Only "EmptyValue" is recognized, returned as a read-only member of ItemType; any other name
    /// yields null.
    /// </summary>
    public Member GetMember(string member)
    {
        switch (member)
        {
            case "EmptyValue":
                return Member.Get(this.ItemType);
            default:
                return null;
        }
    }

    public bool MemberAccessible(string member) => GetMember(member) != null;

    /// <summary>
    /// For a name that MemberAccessible rejects, GetMember returns null and this line throws
    /// NullReferenceException.
    /// </summary>
    public ExpressionType MemberType(string member) => GetMember(member).MemberType;
}
