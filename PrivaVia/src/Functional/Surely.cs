/*
 * Wraps a reference that is checked against null at construction, and forwards equality, hashing
 * and text to the wrapped object. An implicit conversion lets a Surely be passed wherever T is
 * expected.
 */
using System;
using System.Linq;

namespace PrivaVia.Functional
{
    /// <summary>
    /// Adaptation of a struct wrapping a not-null intent from 
    /// <see cref="http://codereview.stackexchange.com/questions/31246/explicit-not-null-contract/31316">Here</see>
    /// </summary>
    public struct Surely<T> : IEquatable<Surely<T>> where T : class
    {
        public T Value { get; }

        /// <summary>
        /// Throws ArgumentNullException for null, so a Surely never holds null.
        /// </summary>
        public Surely(T value)
        {
            // There is no implicit conversion from T, so values must come through this constructor
            // and pass the null check.
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public static implicit operator T(Surely<T> surely) => surely.Value;

        /// <summary>
        /// Compares by T's own Equals, called on the wrapped value.
        /// </summary>
        public static bool operator ==(Surely<T> surely, T value) => surely.Value.Equals(value);
        public static bool operator !=(Surely<T> surely, T value) => !(surely == value);

        public static bool operator ==(Surely<T> left, Surely<T> right) => left.Equals(right);
        public static bool operator !=(Surely<T> left, Surely<T> right) => !(left == right);

        public override bool Equals(object obj) => obj is Surely<T> ? Equals((Surely<T>)obj) : false;
        public bool Equals(Surely<T> surely) => Value.Equals(surely.Value);
        /// <summary>
        /// Uses the wrapped value's hash, so it agrees with Equals above.
        /// </summary>
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }
}
