/*
 * Defines the script type for a party: a reference-kind type whose members come from a fixed
 * static table mapping each member name to its type. MemberAccessible and MemberType both read
 * that table, so adding an entry there is enough to expose a new member to scripts. As with the
 * party reference type, every instance equals every other.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.General;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
    public class F2ScriptPartyType : Utility.Types.ExpressionType, ITypeMemberAccess
    {
        /// <summary>
        /// Built once, when the class initializes, and compared with the default case-sensitive
        /// string comparer. PartyType is the only entry whose type comes from the shared factory,
        /// so it reflects whichever factory is installed in ExtendableTypeFactory.Value at that
        /// moment.
        /// </summary>
        private static readonly IReadOnlyDictionary<String, Member> Members =
			new Dictionary<String, Member>
			{
				{ "Name" , Member.Get(ExpressionType.StringType) },
	      { "PartyNo", Member.Get(ExpressionType.IntegerType) },
				{ "CPR", Member.Get(ExpressionType.StringType) },
				{ "CVRP", Member.Get(ExpressionType.StringType) },
				{ "Email", Member.Get(ExpressionType.StringType) },
				{ "Address1", Member.Get(ExpressionType.StringType) },
				{ "Address2", Member.Get(ExpressionType.StringType) },
				{ "PostalCode", Member.Get(ExpressionType.StringType) },
				{ "City", Member.Get(ExpressionType.StringType) },
				{ "CountryCode", Member.Get(ExpressionType.StringType) },
				{ "MobilePhone", Member.Get(ExpressionType.StringType) },
				{ "Phone", Member.Get(ExpressionType.StringType) },
				{ "LocalNumber", Member.Get(ExpressionType.StringType) },
				{ "Telefax", Member.Get(ExpressionType.StringType) },
				{ "CPRStatus", Member.Get(ExpressionType.StringType) },
				{ "ProtectedAddress", Member.Get(ExpressionType.BoolType) },
				{ "PartyType", Member.Get(ExtendableTypeFactory.Value.Enum() ) },
			};
		
        public string Name => "Party";

        public F2ScriptPartyType() : base(TypeId.Reference)
        {
            
        }

        public bool MemberAccessible(string member) => Members.ContainsKey(member);

        /// <summary>
        /// An unknown name throws KeyNotFoundException; MemberAccessible is the check that does not
        /// throw.
        /// </summary>
        public ExpressionType MemberType(string member) => Members[member].MemberType;

        public override bool Equals(object obj)
        {
            return obj is F2ScriptPartyType;
        }

        public override int GetHashCode()
        {
            return typeof(F2ScriptPartyType).GetHashCode();
        }
    }
}
