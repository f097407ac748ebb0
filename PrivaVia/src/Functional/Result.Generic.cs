using System;

namespace PrivaVia.Functional
{
    /// <summary>
    /// Represents a "Result" object, that is either a succesfull result, or a faliure, that also wraps the a result value.
    /// </summary>
    /// <typeparam name="T">The type of the result.</typeparam>
    public class Result<T> : Result
    {
        private readonly T _value;

        /// <exception cref="System.InvalidOperationException">Attempted to extract Value on failed Result</exception>
        public T Value
        { 
            get
            {
                if (!this.IsSuccess)
                     throw new InvalidOperationException("Attempted to extract Value from a failed Result");
                return _value;
            }
        }
        /// <summary>
        /// A failed Result&lt;T&gt; holds default(T), which Value never exposes.
        /// </summary>
        public Result (IError error) : base(error)
        {
            _value = default;
        }
        /// <summary>
        /// The value is stored even on failure, but Value throws unless IsSuccess.
        /// </summary>
        public Result(T value, bool isSuccess, IError error) : base(isSuccess, error) => _value = value;
    }
}
