/*
 * Railway-style combinators over Result. Conversions wrap values, Maybes and errors into results.
 * OnSuccess calls its continuation only on success and otherwise forwards the failure, re-typed
 * when the value type changes. OnFailure runs only on failure. OnBoth always runs. Together they
 * let a chain short-circuit at the first failure while keeping its error.
 */
using System.Collections.Generic;
using static PrivaVia.Functional.Result;

namespace PrivaVia.Functional
{
    public static class ResultExtensions
    {
        /* Conversions */
        public static Result<T> Ok<T>(this T value) => Result.Ok<T>(value);
        /// <summary>
        /// A success is upcast to the wider value type. A failure keeps its error.
        /// </summary>
        public static Result<TResult> As<TSource, TResult> (this Result<TSource> result) where TSource : TResult 
            => result.IsSuccess ? Ok<TResult>(result.Value) : AsFailure<TResult>(result.Error);
        /// <summary>
        /// An empty Maybe becomes a failure carrying the given error.
        /// </summary>
        public static Result<T> ToResult<T> (this Maybe<T> maybe, IError error) where T : class 
            => maybe.HasValue ? Ok(maybe.Value) : AsFailure<T>(error);


        /// <summary>
        /// Attaches a value to a plain success. A failure passes on its error under the new type.
        /// </summary>
        public static Result<T> Wrap<T>(this Result result, T value) 
            => result.IsSuccess ? Ok<T>(value) : result.ToFailure<T>();

        public static Result<T> AsFailure<T>(this IError error) => Failure<T>(error);
        public static Result<T> ToFailure<T>(this Result result) => result.Error.AsFailure<T>();
        public static Result<TResult> ToFailure<TSource, TResult>(this Result<TSource> result) => result.Error.AsFailure<TResult>();


        /* OnSucces maps */
        public static Result OnSuccess(this Result result, System.Action action)
        {
            if (result.IsSuccess) action();
            return result;
        }
        public static Result<T> OnSuccess<T>(this Result<T> result, System.Action<T> action)
        {
            if (result.IsSuccess) action(result.Value);
            return result;
        }
        public static Result OnSuccess(this Result result, System.Func<Result> func) 
            => result.IsSuccess ? func() : result;
        /// <summary>
        /// The plain function's return value is wrapped as a success.
        /// </summary>
        public static Result<TResult> OnSuccess<TSource, TResult>(this Result<TSource> result, System.Func<TSource, TResult> func)
            => result.IsSuccess ? func(result.Value).Ok() : result.ToFailure<TResult>();
        public static Result<TResult> OnSuccess<TSource, TResult>(this Result<TSource> result, System.Func<TSource, Result<TResult>> func)
            => result.IsSuccess ? func(result.Value) : result.ToFailure<TResult>();

        /// <summary>
        /// Overload of <see cref="OnSuccess{TSource, TResult}(System.Collections.Generic.IEnumerable{Functional.Result{TSource}}, System.Func{System.Collections.Generic.IEnumerable{TSource}, Result{TResult}})"/>
        /// </summary>
        public static Result<TResult> OnSuccess<TSource, TResult>(this IEnumerable<Result<TSource>> results, System.Func<IEnumerable<TSource>, TResult> func)
        {
            // Stops enumerating at the first failure and returns its error re-typed. An empty
            // sequence passes an empty list to func.
            var successes = new List<TSource>();
            foreach(var res in results)
            {
                if (res.IsFailure) return res.ToFailure<TSource, TResult>();
                successes.Add(res.Value);
            }
            return ((IEnumerable<TSource>)successes).Apply(func).Ok();
        }
        /// <summary>
        /// Evaluate the function only if all results are non-failures, otherwise return the first failing result.
        /// </summary>
        public static Result<TResult> OnSuccess<TSource, TResult>(this IEnumerable<Result<TSource>> results, System.Func<IEnumerable<TSource>, Result<TResult>> func)
        {
            // Same short-circuit as the overload above, but func's own Result is returned as is,
            // so it may fail too.
            var successes = new List<TSource>();
            foreach (var res in results)
            {
                if (res.IsFailure) return res.ToFailure<TSource, TResult>();
                successes.Add(res.Value);
            }
            return ((IEnumerable<TSource>)successes).Apply(func);
        }


        /* OnFailure maps*/
        public static Result OnFailure(this Result result, System.Action action)
        {
            if (result.IsFailure) action();
            return result;
        }
        public static Result<T> OnFailure<T>(this Result<T> result, System.Action<Result<T>> action)
        {
            if (result.IsFailure) action(result);
            return result; 
        }
        /// <summary>
        /// Replaces a failure with func's result. Successes are returned unchanged.
        /// </summary>
        public static Result OnFailure(this Result result, System.Func<Result> func)
            => result.IsFailure ? func() : result;

        public static Result OnBoth(this Result result, System.Action<Result> action)
        {
            action(result);
            return result;
        }
        /// <summary>
        /// Lets any outcome be mapped to an arbitrary value, ending the chain.
        /// </summary>
        public static T OnBoth<T> (this Result result, System.Func<Result, T> func)
            => func(result);


        /// <summary>
        /// A success whose value fails the predicate becomes a failure with errorType. Failures
        /// pass through without calling the predicate.
        /// </summary>
        public static Result<T> Ensure<T> (this Result<T> result, System.Func<T, bool> predicate, IError errorType)
            => result.IsSuccess && !predicate(result.Value) ? errorType.AsFailure<T>() : result;


        /// <summary>
        /// Turns a sequence of results into one result of a list. [Ok 1, Ok 2] gives Ok [1, 2], and
        /// [Ok 1, Fail e, Fail f] gives a failure with e. An empty sequence gives Ok with an empty
        /// list.
        /// </summary>
        public static Result<List<T>> Invert<T>(this IEnumerable<Result<T>> results)
        {
            var successes = new List<T>();
            foreach (var res in results)
            {
                if (res.IsFailure) return res.ToFailure<T, List<T>>();
                successes.Add(res.Value);
            }
            return successes.Ok();
        }
    }
}
