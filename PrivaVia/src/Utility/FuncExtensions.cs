using System;

namespace PrivaVia.Utility;

/// <summary>
/// Identity helpers that give a method group or lambda an explicit delegate type, and adapt a Func
/// to an Action.
/// </summary>
public static class FuncExtensions
{
    /// <summary>
    /// Converts method group to explicit Func or Action types
    /// This is useful to avoid ambiguous calls, when you can have different overloads for Action or Function
    /// You need these extensions due to c# lack of typeconversions for method groups
    /// Example:
    /// SomefulMethod(default:FuncExtension.Lambda(SomeMethodOverload));
    /// SomefulMethod(default:FuncExtension.Lambda((Arg1, Arg2) => SomeMethodOverload(Arg1, Arg2)));
    /// </summary>
    public static Func<TResult> Lambda<TResult>(Func<TResult> func) => func;
    public static Func<T1, T2, T3, T4, TResult> Lambda<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> func) => func;

    /// <summary>
    /// The result of func is discarded.
    /// </summary>
    public static Action<TArgs> ToAction<TArgs, TResult>(this Func<TArgs, TResult> func) => args => func(args);
}
