/*
 * Types the script log object, whose only members, Write and WriteLine, are callables taking one
 * string. Each returns a new Log type, so a call's result can itself be member-accessed again.
 */
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.General;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
	public class F2ScriptLogType : ExpressionType, ITypeMemberAccess
	{
		// ReSharper disable once MemberCanBePrivate.Global
		public static StandardInvokableType Write =>
			new StandardInvokableType(new[] {StringType}, new F2ScriptLogType());

		public static StandardInvokableType WriteLine =>
			new StandardInvokableType(new[] {StringType}, new F2ScriptLogType());

		public string Name { get; } = "Log";

		public F2ScriptLogType() : base(TypeId.ScriptType) { }

		/// <summary>
		/// Returns a fresh Member per lookup and null for any other name. MemberType dereferences
		/// that null, so an unknown name throws NullReferenceException unless MemberAccessible is
		/// checked first.
		/// </summary>
		public Member GetMember(string memberName)
		{
			switch (memberName)
			{
				case nameof(Write): return Member.Get(Write);
				case nameof(WriteLine): return Member.Get(WriteLine);
				default: return null;
			}
		}

		public bool MemberAccessible(string member) => GetMember(member) != null;

		public ExpressionType MemberType(string member) => GetMember(member).MemberType;
	}
}
