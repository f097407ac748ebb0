/*
 * Only updates are acted on: create, read and delete calls do nothing, and an update hands the
 * original and the new User to UserEventLogHandler.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.Database.Generic.LoggingProvider;

namespace PrivaVia.Cabinet.Server.loggingProvider.Impl
{
	class UserLoggingProvider : LoggingProviderBase
	{
		public override void LogCreate(object o)
		{
		}

		public override void LogDelete(object o)
		{
		}

		public override void LogDelete(List<object> objs)
		{
		}

		public override void LogRead(object o)
		{
		}

		public override void LogRead(List<object> objs)
		{
		}

		public override void LogUpdate(object o, object orig)
		{
			// An object that is not a User makes the cast throw InvalidCastException.
			User user = (User) o;
			User origUser = (User)orig;

			new UserEventLogHandler().LogUserUpdated(origUser, user);
		}
	}
}
