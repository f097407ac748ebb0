using System;

namespace PrivaVia.Functional
{
    ///<summary>
    /// This is a reference type version of <see cref="System.Nullable{T}"/>. And the struct has methods somewhat similar
    /// to that of Stanard ML's <see cref="http://www.standardml.org/Basis/option.html">option type</see> and 
    /// <see cref="http://www.standardml.org/Basis/general.html">general type</see>. Like options it can be in two states,
    /// with or without a value. Unlike <see cref="System.Nullable{T}"/> it wraps a reference type.
    ///</summary>
    public readonly struct Maybe<T> : IEquatable<Maybe<T>> where T : class
    {
        /// <summary>
        /// A null _value is the only marker of the no-value state, so default(Maybe&lt;T&gt;) has
        /// no value.
        /// </summary>
        private readonly T _value;
        public T Value
        {
            get =>
              _value ??
              throw new InvalidOperationException("Attempted to extract null Value from Maybe");
        }
        public bool HasValue => !HasNoValue;
        public bool HasNoValue => _value == null;

        private Maybe(T value) => _value = value;

        /// <summary>
        /// Converting a null reference gives the same no-value state as NoValue().
        /// </summary>
        public static implicit operator Maybe<T>(T value) => new Maybe<T>(value);
        public static Maybe<T> NoValue() => new Maybe<T>(default(T));

        public override bool Equals(object obj) => obj is Maybe<T> ? Equals((Maybe<T>)obj) : false;
        /// <summary>
        /// Two no-value instances are equal. Otherwise the left value's Equals decides.
        /// </summary>
        public bool Equals(Maybe<T> other) =>
          HasValue ?
          other.HasValue && _value.Equals(other._value) :
          other.HasNoValue;

        public static bool operator ==(Maybe<T> left, Maybe<T> right) => left.Equals(right);
        public static bool operator !=(Maybe<T> left, Maybe<T> right) => !(left == right);
        /// <summary>
        /// This is false whenever there is no value, even against a null reference, so != returns
        /// true in that case.
        /// </summary>
        public static bool operator ==(Maybe<T> maybe, T value) => maybe.HasValue && maybe._value.Equals(value);
        public static bool operator !=(Maybe<T> maybe, T value) => !(maybe == value);
        /// <summary>
        /// The no-value state hashes to 0, which keeps hashing consistent with Equals.
        /// </summary>
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        /// <summary>
        /// The no-value state prints as an empty string.
        /// </summary>
        public override string ToString() => _value?.ToString() ?? string.Empty;

        /// <summary>
        /// Get the value out of the container, if there is no value return the provided value that defaults to null.
        /// </summary>
        /// <param name="defaultValue">A default value that can be set to something other than null.</param>
        public T Unwrap(T defaultValue = null) => _value ?? defaultValue;

        /// <summary>
        /// Unwrap in such a functional way that accepts an action and discards any type that possibly returns. This will
        /// only apply the function if there is a value to apply it to.
        /// </summary>
        public void Unwrap(Action<T> action)
        {
            // The action is skipped silently when there is no value.
            if(HasValue)
                action.Invoke(_value);
        }

        /// <summary>
        /// Unwrap in such a functional way that we return a value from the regualar .Unwrap(). We avoid returning a
        /// <see cref="Maybe{TResult}"/> because then we would need to query for the <see cref="Maybe{TResult}.HasValue"/> ,
        /// but unwrap should be used at the end of a computation to just get the value out of a <see cref="Maybe{T}"/> with
        /// the proper branch handling with a <see cref="Func{TResult}"/>.
        /// </summary>
        public TResult Unwrap<TResult>(Func<T, TResult> func) =>
          !HasValue ?
          default(TResult) :
          func(_value);
    }
}
