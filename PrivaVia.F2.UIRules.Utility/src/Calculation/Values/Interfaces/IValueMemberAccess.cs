/*
 * Runtime counterparts of the member type contracts: one reads a named member's value and the
 * other assigns one, each narrowing Type with a new declaration.
 */
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;

public interface IValueMemberAccess : IValue
{
    new ITypeMemberAccess Type { get; }
    object? AccessMember(string member);
}

public interface IValueMemberAssign : IValue
{
    new ITypeMemberAssign Type { get; }
    void AssignMember(string member, object? value);
}
