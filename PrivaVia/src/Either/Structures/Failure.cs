/*
 * Failed branch of a two-way result: IsFailure is always true, and only the failure value can be
 * read.
 */
using System;

namespace PrivaVia.Either.Structures
{
	public class Failure<TSuccess, TFailure> : IResult<TSuccess, TFailure>
	{
		public bool IsSuccess => false;
		public bool IsFailure => true;

		public TFailure Result { get; }

		public Failure(TFailure result)
		{
			Result = result;
		}

		public TSuccess SuccessResult => throw new InvalidOperationException();
		public TFailure FailureResult => Result;
	}
}
