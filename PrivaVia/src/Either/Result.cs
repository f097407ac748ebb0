using System;
using PrivaVia.Either.Structures;

namespace PrivaVia.Either
{
	/// <summary>
	/// Builds IResult values.
	/// </summary>
	public static class Result
	{
		public static IResult<TSuccess, TFailure> Success<TSuccess, TFailure>(TSuccess result) => new Success<TSuccess, TFailure>(result);

		public static IResult<TSuccess, TFailure> Failure<TSuccess, TFailure>(TFailure result) => new Failure<TSuccess, TFailure>(result);

		/// <summary>
		/// Runs f; an exception it throws becomes the failure instead of propagating.
		/// </summary>
		public static IResult<T, Exception> WithTryCatch<T>(Func<T> f)
		{
			try
			{
				return Success<T, Exception>(f());
			}
			catch (Exception e)
			{
				return Failure<T, Exception>(e);
			}
		}
	}
}
