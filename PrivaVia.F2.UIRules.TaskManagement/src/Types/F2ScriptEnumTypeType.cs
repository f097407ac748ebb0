/*
 * Types an enum type descriptor. Name is a string, Items is the enum item list type, and Item is a
 * callable taking one string and returning an enum item. The static table fixes these three
 * members; any other name is inaccessible, and MemberType throws for it.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.General;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
	public class F2ScriptEnumTypeType : ExpressionType, ITypeMemberAccess
	{
		public string Name { get; } = "EnumType";

		/// <summary>
		/// Static and recreated on each read. The table holds the copy made when the class
		/// initialized.
		/// </summary>
		public static StandardInvokableType Item =>
			new StandardInvokableType(new[] {StringType}, F2ScriptTypes.EnumItem);

		public F2ScriptEnumTypeType() : base(TypeId.ScriptType) { }

		private static readonly IReadOnlyDictionary<string, Member> Members = new Dictionary<string, Member>
		{
			["Name"] = Member.Get(StringType),
			["Items"] = Member.Get(F2ScriptTypes.EnumItemList),
			["Item"] = Member.Get(Item)
		};

		public bool MemberAccessible(string member) => Members.ContainsKey(member);

		public ExpressionType MemberType(string member) => Members[member].MemberType;

		public override bool Equals(object obj) { return obj is F2ScriptEnumTypeType; }

		public override int GetHashCode() { return typeof(F2ScriptEnumTypeType).GetHashCode(); }
	}
}
