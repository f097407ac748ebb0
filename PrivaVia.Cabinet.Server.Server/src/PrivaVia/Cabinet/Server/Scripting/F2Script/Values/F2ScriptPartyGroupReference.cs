/*
 * Describes, without resolving it, which party or group a script refers to. Each static factory
 * sets a ReferenceKind together with the fields that kind needs, such as a security group name,
 * party number, user name, organization name or party. The private constructor makes these
 * factories the only way to build one. The fields themselves come from F2ScriptBasePartyReference.
 */
using PrivaVia.F2.Scripting.Interface;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values
{
    public class F2ScriptPartyGroupReference : F2ScriptBasePartyReference, IValue, IPartyGroupReferenceResult
    {
        public F2ScriptPartyGroupReferenceType Type => F2ScriptTypes.PartyGroupReference;

        ExpressionType IValue.Type => Type;

        private F2ScriptPartyGroupReference() { }

        /// <summary>
        /// Me and MyUnit are properties, not cached fields, so each read creates a new instance.
        /// They carry only the kind.
        /// </summary>
        public static F2ScriptPartyGroupReference Me => new F2ScriptPartyGroupReference {Kind = ReferenceKind.Me};
        public static F2ScriptPartyGroupReference MyUnit => new F2ScriptPartyGroupReference { Kind = ReferenceKind.MyUnit };

        public static F2ScriptPartyGroupReference OfSecurityGroupName(string name)
            => new F2ScriptPartyGroupReference { Kind = ReferenceKind.SecurityGroup, SecurityGroupName = name };

        /// <summary>
        /// Same as OfSecurityGroupName, but also sets OrganizationNo so the group name is paired
        /// with an organization.
        /// </summary>
        public static F2ScriptPartyGroupReference OfSecurityGroupNameAndOrganizationNumber(string name, int organizationNo)
            => new F2ScriptPartyGroupReference { Kind = ReferenceKind.SecurityGroup, SecurityGroupName = name, OrganizationNo = organizationNo };

        /// <summary>
        /// A party number maps to the PartyNumber kind.
        /// </summary>
        public static F2ScriptPartyGroupReference OfPartyNumber(int partyNo)
            => new F2ScriptPartyGroupReference { Kind = ReferenceKind.PartyNumber, PartyNo = partyNo };

        /// <summary>
        /// Keeps the PartyNumber kind and also sets OrganizationNo.
        /// </summary>
        public static F2ScriptPartyGroupReference OfPartyNumberAndOrganizationNumber(int partyNo, int organizationNo)
            => new F2ScriptPartyGroupReference { Kind = ReferenceKind.PartyNumber, PartyNo = partyNo, OrganizationNo = organizationNo };

        public static F2ScriptPartyGroupReference OfUserName(string user)
            => new F2ScriptPartyGroupReference { Kind = ReferenceKind.User, UserName = user };

        /// <summary>
        /// Keeps the User kind and adds OrganizationNo alongside the user name.
        /// </summary>
        public static F2ScriptPartyGroupReference OfUserNameAndOrganizationNumber(string user, int organizationNo)
            => new F2ScriptPartyGroupReference { Kind = ReferenceKind.User, UserName = user, OrganizationNo = organizationNo };

        /// <summary>
        /// Only the Organization kind and its name are set; no organization number is stored.
        /// </summary>
        public static F2ScriptPartyGroupReference OfOrganizationName(string organization)
            => new F2ScriptPartyGroupReference { Kind = ReferenceKind.Organization, OrganizationName = organization };
        /// <summary>
        /// Wraps an already known F2ScriptParty under the Party kind, rather than naming it by text
        /// or number.
        /// </summary>
        public static F2ScriptPartyGroupReference OfParty(F2ScriptParty party) => new F2ScriptPartyGroupReference { Kind = ReferenceKind.Party, Party = party };
    }
}
