/*
 * Wraps an EsdhParty as a script value with three readable members: Name, PartyNo and Kind.
 * Instances come only from OfEsdhParty, because the constructor is private. The constructor copies
 * the party's fields once and classifies the party into one of four kind strings.
 */
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values
{
    public class F2ScriptPartyGroup : IValueMemberAccess
    {
        public const string SecurityGroupKind = "SecurityGroup";
        public const string UnitKind = "Unit";
        public const string TeamKind = "Team";
        public const string UserKind = "User";

        public F2ScriptPartyGroupType Type => F2ScriptTypes.PartyGroup;

        ITypeMemberAccess IValueMemberAccess.Type => Type;

        ExpressionType IValue.Type => Type;

        public string Name { get; }

        public int? PartyNo { get; }

        public string Kind { get; }

        public EsdhParty EsdhParty { get; }

        private F2ScriptPartyGroup(EsdhParty esdhParty)
        {
            Name = esdhParty.Name;
            // PartyNo comes from DocSearchId and may be null.
            PartyNo = esdhParty.DocSearchId;
            Kind = DetermineKind(esdhParty);
            EsdhParty = esdhParty;
        }

        /// <summary>
        /// The checks run in order, so a party flagged both as access group and as team is reported
        /// as SecurityGroup. A party with no flag set falls through to Unit.
        /// </summary>
        private static string DetermineKind(EsdhParty party)
        {
            if (party.IsAccessGroup)
                return SecurityGroupKind;
            else if (party.IsTeam)
                return TeamKind;
            else if (party.IsUser)
                return UserKind;
            else
                return UnitKind;
        }

        public object AccessMember(string member)
        {
            switch (member)
            {
                case "Name":
                    return Name;
                case "PartyNo":
                    return PartyNo;
                case "Kind":
                    return Kind;
                default:
                    // Any other member name throws, with the name as the message.
                    throw new System.InvalidOperationException(member);
            }
        }

        /// <summary>
        /// The cast to object makes the null test a reference comparison, which bypasses any ==
        /// operator EsdhParty may define. A null party gives null, not a wrapper.
        /// </summary>
        public static F2ScriptPartyGroup OfEsdhParty(EsdhParty esdhParty) => (object)esdhParty == null ? null : new F2ScriptPartyGroup(esdhParty);
    }
}
