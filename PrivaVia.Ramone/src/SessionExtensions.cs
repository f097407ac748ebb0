using Ramone;

namespace PrivaVia.Ramone
{
	public static class SessionExtensions
	{
		/// <summary>
		/// Binds a request to the template's address, expanded with the parameters set on it and
		/// resolved against the session's base address.
		/// </summary>
		public static Request Bind(this ISession session, UriTemplate template) => session.Bind(template.Resolve());
	}
}
