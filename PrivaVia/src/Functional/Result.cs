/*
 * A success-or-failure outcome that carries an IError. The constructor enforces that success pairs
 * with NoError and failure with an error, and throws otherwise. Ok and Failure build both the
 * plain and the value-carrying forms.
 */
using System;

namespace PrivaVia.Functional
{
    /// <summary>
    /// Represents a "Result" object, that is either a succesfull result, or a faliure.
    /// </summary>
    public class Result
    {
        public bool IsSuccess { get; }
        public bool IsFailure => !IsSuccess;
        public IError Error { get; }

        protected Result(IError error) : this(false, error) { }
        protected Result(bool isSuccess, IError error)
        {
            // For example, isSuccess true with an Error throws here, and isSuccess false with
            // NoError throws below.
            if (isSuccess && error.IsAnError)
                throw new InvalidOperationException("Attempted to initialize Result with inconsistent arguments: isSuccess = true, error = Error");
            if (!isSuccess && !error.IsAnError)
                throw new InvalidOperationException("Attempted to initialize Result with inconsistent arguments: isSuccess = false, error = NoError");
            (IsSuccess, Error) = (isSuccess, error);
        }

        public static Result Ok() => new Result(true, new NoError());
        public static Result Failure(IError errorType) => new Result(errorType);
        public static Result<T> Failure<T>(IError errorType) => new Result<T>(errorType);
        public static Result<T> Ok<T>(T value) => new Result<T>(value, true, new NoError());
    }
}
