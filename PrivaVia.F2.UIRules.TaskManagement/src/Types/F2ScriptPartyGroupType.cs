/*
 * Types a party group record with three read-only members: Name and Kind as strings and PartyNo as
 * an integer. Lookups go through one static table, so an unlisted name fails MemberAccessible and
 * throws in MemberType. Equality depends only on the runtime type.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.General;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
	public class F2ScriptPartyGroupType : ExpressionType, ITypeMemberAccess
	{
		public string Name { get; } = "PartyGroup";

		public F2ScriptPartyGroupType() : base(TypeId.ScriptType) { }

		private static readonly IReadOnlyDictionary<string, Member> Members = new Dictionary<string, Member>
		{
			["Name"] = Member.Get(StringType),
			["PartyNo"] = Member.Get(IntegerType),
			["Kind"] = Member.Get(StringType),
		};

		public bool MemberAccessible(string member) => Members.ContainsKey(member);

		public ExpressionType MemberType(string member) => Members[member].MemberType;

		public override bool Equals(object obj) { return obj is F2ScriptPartyGroupType; }

		public override int GetHashCode() { return typeof(F2ScriptPartyGroupType).GetHashCode(); }
	}
}
