namespace PrivaVia.Either
{
	/// <summary>
	/// Either a success carrying a TSuccess or a failure carrying a TFailure.
	/// </summary>
	public interface IResult<TSuccess, TFailure>
	{
		bool IsSuccess { get; }
		bool IsFailure { get; }
		TSuccess SuccessResult { get; }
		TFailure FailureResult { get; }
	}
}
