/*
 * Holds an eagerly set value in a plain property; the parameterless constructor leaves it at
 * default.
 */
namespace PrivaVia.Values {
    internal sealed class StrictValue<T> : IMutableValue<T> {
        public T Value { get; set; }

        public StrictValue(T value) {
            this.Value = value;
        }

        public StrictValue() { }

        public override string ToString() => this.Value.ToString();
    }
}
