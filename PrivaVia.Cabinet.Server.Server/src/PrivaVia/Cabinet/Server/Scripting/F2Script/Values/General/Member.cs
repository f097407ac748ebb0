/*
 * Pairs a getter with an optional setter, and the private constructor forces creation through the
 * two factories. Get leaves Setter null, so a caller must check it before setting; GetSet supplies
 * both.
 */
using System;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.General
{
	public class Member
	{
		public Func<object> Getter { get; }
		public Action<object> Setter { get; }

		private Member(Func<object> getter, Action<object> setter)
		{
			this.Getter = getter;
			this.Setter = setter;
		}

		public static Member Get(Func<object> getter) => new Member(getter, null);
		public static Member GetSet(Func<object> getter, Action<object> setter) => new Member(getter, setter);
	}
}
