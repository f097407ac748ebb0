using System;

namespace PrivaVia.Functional
{
    public static class ConditionalExecutionExtensions
    {
        /// <summary>
        /// Conditionally apply a transform on the value, and returns the result if the decision is true (otherwise the unmodified value)
        /// </summary>
        public static T IfThen<T>(this T value, bool decision, Func<T, T> func)
            => decision ? func(value) : value;

        /// <summary>
        /// Executes the action only if the object is non-null (safe execution/no opertaion if value is null)
        /// </summary>
        public static void IfNonNullExecute<T> (this T value, Action<T> action) where T : class
        {
            if (value != null) action(value);
        }
        /// <summary>
        /// Executes the action only if the nullable has a value (safe execution/no opertaion if value is null)
        /// </summary>
        public static void IfNonNullExecute<T>(this T? value, Action<T> action) where T : struct
        {
            if(value.HasValue)  action(value.Value);
        }

    }
}
