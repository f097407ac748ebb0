using System;

namespace PrivaVia.Values
{
    public static class Value
    {
        // Strict Value provider
        public static IMutableValue<T> Strict<T>() => new StrictValue<T>();

        public static IMutableValue<T> Strict<T>(T initialValue) => new StrictValue<T>(initialValue);

        // Lazy Value provider
        public static IMutableValue<T> Lazy<T>(Lazy<T> lazyInitialValue) => new LazyValue<T>(lazyInitialValue);

        /// <summary>
        /// These overloads take System.Lazy&lt;T&gt; or a factory. The static PrivaVia.Lazy helper
        /// is a separate, non-generic type.
        /// </summary>
        public static IMutableValue<T> Lazy<T>(Func<T> initialValueFactory) => new LazyValue<T>(initialValueFactory);
    }
}
