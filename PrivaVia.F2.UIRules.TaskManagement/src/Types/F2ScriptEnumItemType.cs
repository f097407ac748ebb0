/*
 * Describes, for script type checking, an enum item value with two read-only string members, Value
 * and Title. Lookups go through a static table, and all instances compare equal.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.General;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
	public class F2ScriptEnumItemType : ExpressionType, ITypeMemberAccess
	{
		public string Name { get; } = "EnumItem";

		public F2ScriptEnumItemType() : base(TypeId.ScriptType) { }

		/// <summary>
		/// Built once when the class is first used. MemberType indexes it directly, so an unknown
		/// name throws KeyNotFoundException unless MemberAccessible is checked first.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, Member> Members = new Dictionary<string, Member>
		{
			["Value"] = Member.Get(StringType),
			["Title"] = Member.Get(StringType)
		};

		public bool MemberAccessible(string member) => Members.ContainsKey(member);

		public ExpressionType MemberType(string member) => Members[member].MemberType;

		public override bool Equals(object obj) { return obj is F2ScriptEnumItemType; }

		public override int GetHashCode() { return typeof(F2ScriptEnumItemType).GetHashCode(); }
	}
}
