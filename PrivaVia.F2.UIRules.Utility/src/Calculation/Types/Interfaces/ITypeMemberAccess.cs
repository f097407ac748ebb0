/*
 * Separate type contracts for reading members and for assigning them. Each checks a member name
 * and gives that member's ExpressionType, which may be null.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

public interface ITypeMemberAccess : IType
{
    bool MemberAccessible(string member);
    ExpressionType? MemberType(string member);
}

public interface ITypeMemberAssign : IType
{
    bool MemberAssignable(string member);
    ExpressionType? MemberType(string member);
}
