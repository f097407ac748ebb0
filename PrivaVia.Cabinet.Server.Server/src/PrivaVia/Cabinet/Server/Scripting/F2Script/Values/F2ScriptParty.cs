/*
 * Wraps a contact for scripts. OfScriptParty builds the wrapper from a ScriptParty, keeping its
 * EsdhParty reference and converting its party type once into an F2ScriptEnum. AccessMember then
 * maps a script member name to one of the properties. Every detail property other than PartyType
 * reads the wrapped EsdhParty on each access, so a change to that party shows in later reads,
 * while PartyType stays as computed at construction.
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
    /// <summary>
    /// Read-only script view of a contact's details, taken from the wrapped EsdhParty.
    /// </summary>
    public class F2ScriptParty : IValueMemberAccess
    {
        public F2ScriptPartyType Type => F2ScriptTypes.Party;

        ITypeMemberAccess IValueMemberAccess.Type => Type;

        ExpressionType IValue.Type => Type;

        public EsdhParty Party { get; }

        public string Name => Party.Name;

        /// <summary>
        /// Nullable, so a party without a DocSearchId gives a script null rather than zero.
        /// </summary>
        public int? PartyNo => Party.DocSearchId;

        /// <summary>
        /// The script member names differ from the source property names here and on the next
        /// property, so a mapping change must edit both the getter and its switch case.
        /// </summary>
        public string CPR => Party.CVRCPR;

        public string CVRP => Party.CVR_P;

        public string Email => Party.EMail;

        public string Address1 => Party.Address1;

        public string Address2 => Party.Address2;

        public string PostalCode => Party.PostalCode;

        public string City => Party.City;

        public string CountryCode => Party.CountryCode;

        public string MobilePhone => Party.MobilePhone;

        public string Phone => Party.Phone;

        public string LocalNumber => Party.Local;

        public string Telefax => Party.Telefax;

        public string CPRStatus => Party.CPRStatusCode;

        /// <summary>
        /// The only non-nullable detail, so this member never yields null to a script.
        /// </summary>
        public bool ProtectedAddress => Party.ProtectedAddress;

        /// <summary>
        /// Set once in the constructor, unlike the getters above.
        /// </summary>
        public F2ScriptEnum PartyType { get; }

        /// <summary>
        /// Private, so instances come only from OfScriptParty, which handles null.
        /// </summary>
        private F2ScriptParty(ScriptParty party)
        {
            // Only the reference is stored. If party.Party is null, construction still succeeds,
            // but every getter from Name to ProtectedAddress then throws NullReferenceException
            // when read.
            Party = party.Party;
            PartyType = F2ScriptEnum.OfEnumTypeItem(party.PartyType);
        }

        /// <summary>
        /// Member names match the property names, except "LocalNumber" which reads Party.Local. An
        /// unknown name throws with the name as the message.
        /// </summary>
        public object AccessMember(string member)
        {
            // The switch compares strings exactly and case-sensitively, so "name" falls to the
            // default branch.
            switch (member)
            {
                case "Name":
                    return Name;
                case "PartyNo":
                    // Boxing a null int? gives a null object, so the script sees null, not an
                    // empty nullable.
                    return PartyNo;
                case "CPR":
                    return CPR;
                case "CVRP":
                    return CVRP;
                case "Email":
                    return Email;
                case "Address1":
                    return Address1;
                case "Address2":
                    return Address2;
                case "PostalCode":
                    return PostalCode;
                case "City":
                    return City;
                case "CountryCode":
                    return CountryCode;
                case "MobilePhone":
                    return MobilePhone;
                case "Phone":
                    return Phone;
                case "LocalNumber":
                    return LocalNumber;
                case "Telefax":
                    return Telefax;
                case "CPRStatus":
                    return CPRStatus;
                case "ProtectedAddress":
                    return ProtectedAddress;
                case "PartyType":
                    return PartyType;
                default:
                    throw new System.InvalidOperationException(member);
            }
        }

        /// <summary>
        /// A null input gives null rather than throwing, so scripts can hold an absent contact.
        /// </summary>
        public static F2ScriptParty OfScriptParty(ScriptParty party) => party == null ? null : new F2ScriptParty(party);
    }
}
