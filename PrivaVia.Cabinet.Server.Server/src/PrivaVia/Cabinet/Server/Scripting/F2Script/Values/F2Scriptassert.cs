/*
 * Exposes a ScriptAssertion to scripts as the assert value. Member access looks up Fail, IsTrue or
 * IsFalse by name and returns a new method object bound to this wrapper. Invoking that object
 * unpacks the arguments and forwards them to the wrapped assertion. Each method returns the unit
 * value when the assertion call returns normally. The execution service reports a
 * ScriptAssertionException only when it is the inner exception of the failure it catches.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.General;
using PrivaVia.F2.Scripting.Interface.Assertion;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Functional;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values;

public class F2ScriptAssert : IValueMemberAccess
{
	public F2ScriptAssertType Type => F2ScriptTypes.Assert;

	ITypeMemberAccess IValueMemberAccess.Type => Type;
	ExpressionType IValue.Type => Type;
	
	public ScriptAssertion Assert { get; }
	
	private IReadOnlyDictionary<string, Member> Members { get; }

	public F2ScriptAssert(ScriptAssertion assert)
	{
		Assert = assert;
		// Keys come from nameof on ScriptAssertion members, so script names must match Fail,
		// IsTrue and IsFalse exactly; each access builds a new method object.
		Members = new Dictionary<string, Member>
        {
            [nameof(Assert.Fail)] = Member.Get(() => new FailMethod(this)),
            [nameof(Assert.IsTrue)] = Member.Get(() => new IsTrueMethod(this)),
            [nameof(Assert.IsFalse)] = Member.Get(() => new IsFalseMethod(this))
        };
	}


	/// <summary>
	/// An unknown member name throws KeyNotFoundException from the dictionary indexer.
	/// </summary>
	public object? AccessMember(string member) => Members[member].Getter();
	
	public class FailMethod : IValueInvokable
	{
		public StandardInvokableType Type => F2ScriptAssertType.Fail;

		ExpressionType IValue.Type => Type;
		ITypeInvokable IValueInvokable.Type => Type;

		public F2ScriptAssert Assert { get; }
		
		public FailMethod(F2ScriptAssert assert)
		{
			Assert = assert;
		}

		public object Invoke(IReadOnlyList<object?> args)
		{
			// Exactly one argument is required, cast to string as the failure message.
			Assert.Assert.Fail(args.ConvertValues<string>());
			return UnitType.Value;
		}
	}

	public class IsTrueMethod : IValueInvokable
	{
		public StandardInvokableType Type => F2ScriptAssertType.IsTrue;

		ExpressionType IValue.Type => Type;
		ITypeInvokable IValueInvokable.Type => Type;

		public F2ScriptAssert Assert { get; }
		
		public IsTrueMethod(F2ScriptAssert assert)
		{
			Assert = assert;
		}
		
		public object Invoke(IReadOnlyList<object?> args)
		{
			// Exactly two arguments: a bool condition and a message that may be null.
			var (isTrue, message) = args.ConvertValues<bool, string?>();
			Assert.Assert.IsTrue(isTrue, message);
			return UnitType.Value;
		}
	}
	
	public class IsFalseMethod : IValueInvokable
	{
		public StandardInvokableType Type => F2ScriptAssertType.IsFalse;

		ExpressionType IValue.Type => Type;
		ITypeInvokable IValueInvokable.Type => Type;

		public F2ScriptAssert Assert { get; }
		
		public IsFalseMethod(F2ScriptAssert assert)
		{
			Assert = assert;
		}
		
		public object Invoke(IReadOnlyList<object?> args)
		{
			// Takes the same argument shape as IsTrue.
			var (isFalse, message) = args.ConvertValues<bool, string?>();
			Assert.Assert.IsFalse(isFalse, message);
			return UnitType.Value;
		}
	}
}
