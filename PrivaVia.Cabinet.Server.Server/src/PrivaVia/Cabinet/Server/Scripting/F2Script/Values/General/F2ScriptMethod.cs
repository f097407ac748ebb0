using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum;
using PrivaVia.F2.Scripting.Interface;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Functional;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.General
{
	/// <summary>
	/// A method of a script value (a case's AddKeyword, Close, ...): its signature, from the value's
	/// type, and what it does with the arguments a script passes.
	/// </summary>
	public class F2ScriptMethod : IValueInvokable
	{
		public StandardInvokableType Type { get; }
		ITypeInvokable IValueInvokable.Type => Type;
		ExpressionType IValue.Type => Type;
		private Func<IReadOnlyList<object>, object> Body { get; }

		public F2ScriptMethod(StandardInvokableType type, Func<IReadOnlyList<object>, object> body)
		{
			Type = type;
			Body = body;
		}

		public object Invoke(IReadOnlyList<object> args) => Body(args);

		/// <summary>
		/// A method that returns nothing to the script.
		/// </summary>
		public static F2ScriptMethod Void(StandardInvokableType type, Action<IReadOnlyList<object>> body)
			=> new F2ScriptMethod(type, args => { body(args); return UnitType.Value; });

		/// <summary>
		/// A method of a case or dossier that takes a party reference or a party; a party is handed
		/// on as a reference to it.
		/// </summary>
		public static StandardInvokableGroup OfParty(StandardInvokableGroupType group, StandardInvokableType ofReference, StandardInvokableType ofParty, Action<IPartyReferenceResult> add)
			=> new StandardInvokableGroup(group,
				Void(ofReference, args => add((F2ScriptPartyReference)args[0])),
				Void(ofParty, args => add(F2ScriptPartyReference.OfParty((F2ScriptParty)args[0]))));

		/// <summary>
		/// The party's role on the case or dossier, given as an enum, travels with the reference as
		/// its party type.
		/// </summary>
		public static F2ScriptPartyReference WithPartyType(F2ScriptPartyReference reference, object partyType)
		{
			reference.PartyType = partyType is F2ScriptEnumBase e && e.Code != null ? new F2ScriptEnumReference(e.Code) : null;
			return reference;
		}
	}
}
