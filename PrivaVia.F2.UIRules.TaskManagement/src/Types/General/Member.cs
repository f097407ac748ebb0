/*
 * Pairs a member's type with whether scripts may assign to it. The private constructor leaves Get
 * (read-only) and GetSet (assignable) as the only ways to create one.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.General;

public class Member
{
    public ExpressionType MemberType { get; }
    public bool MemberAssignable { get; }

    private Member(ExpressionType memberType, bool memberAssignable)
    {
        this.MemberType = memberType;
        this.MemberAssignable = memberAssignable;
    }

    public static Member Get(ExpressionType memberType) =>
        new Member(memberType, false);

    public static Member GetSet(ExpressionType memberType) =>
        new Member(memberType, true);
}
