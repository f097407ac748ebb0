/*
 * Gives the script type of the enum management entry point. Code and Type are callables taking one
 * string: Code yields an enum value from the extendable type factory, and Type yields the enum
 * type descriptor. EmptyValue is an enum value read without a call. Member lookups use one static
 * table, and every instance equals every other.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.General;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
	public class F2ScriptEnumManagementType : ExpressionType, ITypeMemberAccess
	{
		public string Name { get; } = "EnumManagement";

		/// <summary>
		/// Expression-bodied, so each read builds a fresh signature. The Members table keeps the
		/// one instance captured when the class initialized.
		/// </summary>
		public static StandardInvokableType Code =>
			new StandardInvokableType(new[] {StringType}, ExtendableTypeFactory.Value.Enum());

		public static StandardInvokableType Type => new StandardInvokableType(new[] {StringType}, F2ScriptTypes.EnumType);

		public F2ScriptEnumManagementType() : base(TypeId.ScriptType) { }

		private static readonly IReadOnlyDictionary<string, Member> Members = new Dictionary<string, Member>
		{
			["Code"] = Member.Get(Code),
			["Type"] = Member.Get(Type),
			["EmptyValue"] = Member.Get(ExtendableTypeFactory.Value.Enum())
		};

		public bool MemberAccessible(string member) => Members.ContainsKey(member);

		public ExpressionType MemberType(string member) => Members[member].MemberType;

		public override bool Equals(object obj) { return obj is F2ScriptEnumManagementType; }

		public override int GetHashCode() { return typeof(F2ScriptEnumManagementType).GetHashCode(); }
	}
}
