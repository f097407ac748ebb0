/*
 * Pipeline helpers. Execute runs an action and returns the same argument, so calls can chain.
 * Apply passes the argument to a function. Both Through overloads lazily apply every function in a
 * sequence to one argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Functional
{
    public static class Maps
    {
        public static TSource Execute<TSource> (this TSource arg, Action<TSource> action)
        {
            action(arg);
            return arg;
        }
        public static void Apply<TSource> (this TSource arg, Action<TSource> action)
            => action(arg);
        
        public static TResult Apply<TSource, TResult> (this TSource arg, Func<TSource, TResult> func)
            => func(arg);

        public static IEnumerable<TResult> Through<TSource, TResult> (this IEnumerable<Func<TSource, TResult>> funcs, TSource arg)
            => funcs.Select(func => func(arg));
        public static IEnumerable<TResult> Through<TSource, TResult>(this TSource arg, IEnumerable<Func<TSource, TResult>> funcs) 
            => funcs.Select(func => func(arg));

    }
}
