/*
 * Unpacks script call arguments into typed values. Each ConvertValues overload first requires an
 * exact argument count, from zero to four, through CuttingEdge.Conditions and then casts each
 * element in order. Each FitInvoke overload does the same for its delegate's parameter count and
 * passes the results to the delegate.
 */
using System;
using System.Collections.Generic;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values;

public static class ArgsValueConversion
{
	/// <summary>
	/// Only checks that no arguments were passed; the zero-argument FitInvoke uses it.
	/// </summary>
	public static void ConvertValues(this IReadOnlyList<object?> args)
	{
		Condition.Requires(args, nameof(args)).HasLength(0);
	}

	public static A ConvertValues<A>(this IReadOnlyList<object?> args)
	{
		Condition.Requires(args, nameof(args)).HasLength(1);
		// A wrong count throws before any cast. A wrongly typed element throws
		// InvalidCastException, as does a null cast to a value type such as bool; the ! only
		// silences nullable warnings.
		return (A)args[0]!;
	}

	public static (A, B) ConvertValues<A, B>(this IReadOnlyList<object?> args)
	{
		Condition.Requires(args, nameof(args)).HasLength(2);
		return ((A)args[0]!, (B)args[1]!);
	}

	public static (A, B, C) ConvertValues<A, B, C>(this IReadOnlyList<object?> args)
	{
		Condition.Requires(args, nameof(args)).HasLength(3);
		return ((A)args[0]!, (B)args[1]!, (C)args[2]!);
	}

	public static (A, B, C, D) ConvertValues<A, B, C, D>(this IReadOnlyList<object?> args)
	{
		Condition.Requires(args, nameof(args)).HasLength(4);
		return ((A)args[0]!, (B)args[1]!, (C)args[2]!, (D)args[3]!);
	}

	public static A FitInvoke<A>(this IReadOnlyList<object?> args, Func<A> func)
	{
		args.ConvertValues();
		return func.Invoke();
	}

	public static B FitInvoke<A, B>(this IReadOnlyList<object?> args, Func<A, B> func)
	{
		var arg1 = args.ConvertValues<A>();
		return func.Invoke(arg1);
	}

	public static C FitInvoke<A, B, C>(this IReadOnlyList<object?> args, Func<A, B, C> func)
	{
		var (arg1, arg2) = args.ConvertValues<A, B>();
		return func.Invoke(arg1, arg2);
	}

	public static D FitInvoke<A, B, C, D>(this IReadOnlyList<object?> args, Func<A, B, C, D> func)
	{
		var (arg1, arg2, arg3) = args.ConvertValues<A, B, C>();
		return func.Invoke(arg1, arg2, arg3);
	}

	public static E FitInvoke<A, B, C, D, E>(this IReadOnlyList<object?> args, Func<A, B, C, D, E> func)
	{
		var (arg1, arg2, arg3, arg4) = args.ConvertValues<A, B, C, D>();
		return func.Invoke(arg1, arg2, arg3, arg4);
	}
}
