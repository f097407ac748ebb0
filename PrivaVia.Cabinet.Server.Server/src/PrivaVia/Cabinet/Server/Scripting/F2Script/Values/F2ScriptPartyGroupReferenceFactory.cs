/*
 * Provides a script object whose members build party group references. GetMember maps a member
 * name either to a ready reference (Me, MyUnit) or to an invokable, and AccessMember returns that
 * member's value. SecurityGroup, PartyNumber and User are overload groups. Each pairs a
 * one-argument form with a form that also takes an organization number. Organization and Party are
 * single invokables. Every invokable unpacks its argument list, coerces numbers with
 * Convert.ToInt32 and passes the results to the matching F2ScriptPartyGroupReference factory.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.General;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values;

/// <summary>
/// The constructor parameter is used only to build Type from its type environment. The factory
/// keeps no other state.
/// </summary>
public class F2ScriptPartyGroupReferenceFactory(F2ScriptEnvironment f2ScriptEnvironment) :
    IValueMemberAccess
{
    public F2ScriptPartyGroupReferenceFactoryType Type { get; } = new(f2ScriptEnvironment.TypeEnvironment);

    /// <summary>
    /// Both explicit implementations return the same Type object, so the IValue view and the
    /// member-access view report one type.
    /// </summary>
    ExpressionType IValue.Type => Type;
    ITypeMemberAccess IValueMemberAccess.Type => Type;

    /// <summary>
    /// The switch matches names case-sensitively, and any name not listed yields null instead of a
    /// member. The three overload groups receive this factory's Type so they can take their group
    /// types from it.
    /// </summary>
    public Member GetMember(string memberName)
    {
        return memberName switch
        {
            "Me" => Member.Get(() => F2ScriptPartyGroupReference.Me),
            "MyUnit" => Member.Get(() => F2ScriptPartyGroupReference.MyUnit),
            "SecurityGroup" => Member.Get(() => new SecurityGroupMethodGroup(Type)),
            "PartyNumber" => Member.Get(() => new PartyNumberMethodGroup(Type)),
            "User" => Member.Get(() => new UserMethodGroup(Type)),
            "Organization" => Member.Get(() => new OrganizationMethod()),
            "Party" => Member.Get(() => new PartyMethod()),
            _ => null
        };
    }

    /// <summary>
    /// Calls Getter on the member that GetMember finds, so the name must be one GetMember
    /// recognizes. For example, "Me" gives the Me reference and "User" gives a new UserMethodGroup.
    /// </summary>
    public object AccessMember(string member)
    {
        return GetMember(member).Getter();
    }

    /// <summary>
    /// Registers the two SecurityGroup overloads under the SecurityGroup group type taken from the
    /// factory type.
    /// </summary>
    public class SecurityGroupMethodGroup(F2ScriptPartyGroupReferenceFactoryType type) : StandardInvokableGroup(type
        .SecurityGroup,
        new SecurityGroupMethod_Name(), new SecurityGroupMethod_Name_OrganizationNo())
    {
        public class SecurityGroupMethod_Name : IValueInvokable
        {
            public static StandardInvokableType Type => F2ScriptPartyGroupReferenceFactoryType.SecurityGroup_Name;
            ExpressionType IValue.Type => Type;
            ITypeInvokable IValueInvokable.Type => Type;

            public object Invoke(IReadOnlyList<object> args)
            {
                var name = args.ConvertValues<string>();
                return F2ScriptPartyGroupReference.OfSecurityGroupName(name);
            }
        }

        public class SecurityGroupMethod_Name_OrganizationNo : IValueInvokable
        {
            public static StandardInvokableType Type =>
                F2ScriptPartyGroupReferenceFactoryType.SecurityGroup_Name_OrganizationNo;

            ExpressionType IValue.Type => Type;
            ITypeInvokable IValueInvokable.Type => Type;

            public object Invoke(IReadOnlyList<object> args)
            {
                // The organization number arrives as object and goes through Convert.ToInt32, so
                // several input kinds are accepted. A value of 7.0 becomes 7, 2.5 rounds to even
                // giving 2, a numeric string such as "12" is parsed, null becomes 0, and a
                // non-numeric string throws FormatException.
                var (name, organizationNo) = args.ConvertValues<string, object>();
                return F2ScriptPartyGroupReference.OfSecurityGroupNameAndOrganizationNumber(name,
                    Convert.ToInt32(organizationNo));
            }
        }
    }

    public class PartyNumberMethodGroup(F2ScriptPartyGroupReferenceFactoryType type) : StandardInvokableGroup(type
            .PartyNumber,
        new PartyNumberMethod_PartyNo(), new PartyNumberMethod_PartyNo_OrganizationNo())
    {
        public class PartyNumberMethod_PartyNo : IValueInvokable
        {
            public static StandardInvokableType Type => F2ScriptPartyGroupReferenceFactoryType.PartyNumber_PartyNo;
            ExpressionType IValue.Type => Type;
            ITypeInvokable IValueInvokable.Type => Type;

            public object Invoke(IReadOnlyList<object> args)
            {
                // The party number is read as object for the same Convert.ToInt32 coercion. A
                // value outside the Int32 range, such as 3000000000, throws OverflowException.
                var partyNo = args.ConvertValues<object>();
                return F2ScriptPartyGroupReference.OfPartyNumber(Convert.ToInt32(partyNo));
            }
        }

        public class PartyNumberMethod_PartyNo_OrganizationNo : IValueInvokable
        {
            public static StandardInvokableType Type =>
                F2ScriptPartyGroupReferenceFactoryType.PartyNumber_PartyNo_OrganizationNo;

            ExpressionType IValue.Type => Type;
            ITypeInvokable IValueInvokable.Type => Type;

            public object Invoke(IReadOnlyList<object> args)
            {
                // Each number is coerced on its own, party number first and organization number
                // second, matching the factory's parameter order.
                var (partyNo, organizationNo) = args.ConvertValues<object, object>();
                return F2ScriptPartyGroupReference.OfPartyNumberAndOrganizationNumber(Convert.ToInt32(partyNo),
                    Convert.ToInt32(organizationNo));
            }
        }
    }

    public class UserMethodGroup(F2ScriptPartyGroupReferenceFactoryType type) : StandardInvokableGroup(type.User,
        new UserMethod_User(), new UserMethod_User_OrganizationNo())
    {
        public class UserMethod_User : IValueInvokable
        {
            public static StandardInvokableType Type => F2ScriptPartyGroupReferenceFactoryType.User_User;
            ExpressionType IValue.Type => Type;
            ITypeInvokable IValueInvokable.Type => Type;

            public object Invoke(IReadOnlyList<object> args)
            {
                var user = args.ConvertValues<string>();
                return F2ScriptPartyGroupReference.OfUserName(user);
            }
        }

        /// <summary>
        /// Follows the other two-argument overloads: the user name stays a string and the
        /// organization number is coerced with Convert.ToInt32.
        /// </summary>
        public class UserMethod_User_OrganizationNo : IValueInvokable
        {
            public static StandardInvokableType Type =>
                F2ScriptPartyGroupReferenceFactoryType.User_User_OrganizationNo;

            ExpressionType IValue.Type => Type;
            ITypeInvokable IValueInvokable.Type => Type;

            public object Invoke(IReadOnlyList<object> args)
            {
                var (user, organizationNo) = args.ConvertValues<string, object>();
                return F2ScriptPartyGroupReference.OfUserNameAndOrganizationNumber(user, Convert.ToInt32(organizationNo));
            }
        }
    }

    /// <summary>
    /// Organization and Party each have a single signature, so they are plain invokables instead of
    /// groups and need no factory type in their constructors.
    /// </summary>
    public class OrganizationMethod : IValueInvokable
    {
        public static StandardInvokableType Type => F2ScriptPartyGroupReferenceFactoryType.Organization;
        ExpressionType IValue.Type => Type;
        ITypeInvokable IValueInvokable.Type => Type;


        public object Invoke(IReadOnlyList<object> args)
        {
            var name = args.ConvertValues<string>();
            return F2ScriptPartyGroupReference.OfOrganizationName(name);
        }
    }

    public class PartyMethod : IValueInvokable
    {
        public static StandardInvokableType Type => F2ScriptPartyGroupReferenceFactoryType.Party;
        ExpressionType IValue.Type => Type;
        ITypeInvokable IValueInvokable.Type => Type;

        public object Invoke(IReadOnlyList<object> args)
        {
            // Takes an already built F2ScriptParty value rather than a name or number, and wraps
            // that party into a group reference.
            var party = args.ConvertValues<F2ScriptParty>();
            return F2ScriptPartyGroupReference.OfParty(party);
        }
    }
}
