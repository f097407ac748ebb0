/*
 * Wraps a Lazy so the value is computed on first read and then held in a plain field that can be
 * overwritten.
 */
using System;

namespace PrivaVia.Values {
    internal sealed class LazyValue<T> : IMutableValue<T> {
        T _value;

        public Lazy<T> InitialValue { get; private set; }
        public bool HasValue => InitialValue == null;
        public T Value {
            get {
                // Dropping the Lazy marks the value as present, so later reads return the field.
                if (!HasValue) { _value = InitialValue.Value; InitialValue = null; }
                return _value;
            }
            set {
                _value = value;
                InitialValue = null;
            }
        }

        public LazyValue(Lazy<T> initialValue) {
            this.InitialValue = initialValue;
        }

        public LazyValue(Func<T> initialValue) : this(new Lazy<T>(initialValue)) { }

        public override string ToString() => this.Value.ToString();
    }
}
