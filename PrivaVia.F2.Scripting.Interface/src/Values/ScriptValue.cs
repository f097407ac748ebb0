/*
 * Factory plus three IScriptValue implementations that differ in when the original is obtained.
 * ScriptValueForcedDirty copies one value into both Orig and New and keeps the caller's IsDirty.
 * The two lazy classes defer reading the original, from a Lazy<T> or a Func<T>, until Orig or New
 * is first read.
 */
using System;

namespace PrivaVia.F2.Scripting.Interface.Values
{
    public static class ScriptValue
    {
        public static IScriptValue<T> Strict<T>(T initialValue) => new ScriptValueStrict<T>(initialValue);
        /// <summary>
        /// Starts from default(T), for example null for reference types or 0 for int, with IsDirty
        /// false.
        /// </summary>
        public static IScriptValue<T> Strict<T>() => Strict<T>(default(T));
        public static IScriptValue<T> Lazy<T>(Lazy<T> lazyValue) => new ScriptValueLazy<T>(lazyValue);
        public static IScriptValue<T> Lazy<T>(Func<T> initialValueFactory) => new ScriptValueLazyFactory<T>(initialValueFactory);
        public static IScriptValue<T> Dirty<T>(T value, bool isDirty) => new ScriptValueForcedDirty<T>(value, isDirty);
        /// <summary>
        /// The one-argument form is dirty even though Orig equals New.
        /// </summary>
        public static IScriptValue<T> Dirty<T>(T value) => Dirty(value, true);
    }

    public class ScriptValueForcedDirty<T> : IScriptValue<T>
    {
        public bool IsDirty { get; }
        public T Orig { get; }
        /// <summary>
        /// The setter never touches IsDirty, so the constructor's flag stays whatever is assigned.
        /// </summary>
        public T New { get; set; }

        public ScriptValueForcedDirty(T value, bool isDirty)
        {
            Orig = value;
            New = value;
            IsDirty = isDirty;
        }
    }
    public class ScriptValueLazy<T>: IScriptValue<T>
    {
        public bool IsDirty { get; private set; }
        /// <summary>
        /// Becomes null once the value has been read, and that null serves as the initialized flag.
        /// A null constructor argument therefore leaves Orig and New at default(T).
        /// </summary>
        private Lazy<T> LazyValue { get; set; }
        private T _orig;
        public T Orig
        {
            get
            {
                TryInitializeValue();
                return _orig;
            }
        }
        private T _new;
        public T New
        {
            get
            {
                TryInitializeValue();
                return _new;
            }
            set
            {
                SetValue(value);
            }
        }

        public ScriptValueLazy(Lazy<T> lazyValue)
        {
            IsDirty = false;
            LazyValue = lazyValue;
        }

        private bool ValueInitialized() => LazyValue == null;

        private void InitializeValue()
        {
            _orig = LazyValue.Value;
            // A New assigned before the first read is kept; only an untouched New takes the
            // original.
            if (! IsDirty) { _new = _orig; }
            LazyValue = null;
        }

        private void TryInitializeValue()
        {
            if (!ValueInitialized()) InitializeValue();
        }

        private void SetValue(T value)
        {
            // Before initialization every assignment counts as a change, because the original is
            // not yet known. Example: with an original of 5, setting 5 before any read sets
            // IsDirty true, while setting 5 after a read leaves it false.
            if (!ValueInitialized() || !object.Equals(value, _new))
            {
                IsDirty = true;
                _new = value;
            }
        }
    }

    public class ScriptValueLazyFactory<T> : IScriptValue<T>
    {
        public bool IsDirty { get; private set; }
        private Func<T> ValueFactory { get; set; }
        private T _orig;
        public T Orig
        {
            get
            {
                TryInitializeValue();
                return _orig;
            }
        }
        private T _new;
        public T New
        {
            get
            {
                TryInitializeValue();
                return _new;
            }
            set
            {
                SetValue(value);
            }
        }

        public ScriptValueLazyFactory(Func<T> valueFactory)
        {
            IsDirty = false;
            ValueFactory = valueFactory;
        }

        private bool ValueInitialized() => ValueFactory == null;

        private void InitializeValue()
        {
            _orig = ValueFactory();
            if (!IsDirty) { _new = _orig; }
            // Cleared only after the call returns, so a throwing factory runs again on the next
            // read.
            ValueFactory = null;
        }

        private void TryInitializeValue()
        {
            if (!ValueInitialized()) InitializeValue();
        }

        private void SetValue(T value)
        {
            if (!ValueInitialized() || !object.Equals(value, _new))
            {
                IsDirty = true;
                _new = value;
            }
        }
    }
}
