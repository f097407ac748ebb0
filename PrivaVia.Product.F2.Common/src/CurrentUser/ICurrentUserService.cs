/*
 * Holds a settable current-user context alongside the server's time zone id.
 */
namespace PrivaVia.Product.F2.Common.CurrentUser
{
	public interface ICurrentUserService
	{
		ICurrentUserInformation Context { get; set; }

		string ServerTimeZoneId { get; }
	}
}
