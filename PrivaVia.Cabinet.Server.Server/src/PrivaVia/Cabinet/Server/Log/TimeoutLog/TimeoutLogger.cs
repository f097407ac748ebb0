/*
 * Records database timeouts as Info events on the TimeoutLogger logger, tagged with the current
 * user's staff ID and the query details; the manager class supplies the wrapper.
 */
using System;

using PrivaVia.Log.TimeoutLog;
using log4net;
using log4net.Core;
using log4net.Plugin;

using System.Reflection;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Log.TimeoutLog
{
	/// <summary>
	/// Implementation of <see cref="ITimeoutLog"/>.
	/// </summary>
	public class TimeoutLogImpl : LogImpl, ITimeoutLog
	{
		private static readonly Type ThisDeclaringType = typeof (TimeoutLogImpl);

		public TimeoutLogImpl(ILogger logger) : base(logger)
		{
		}

		public void Info(string objectTypeName, string query, bool useLock, bool isListSearch)
		{
			// Same event with no exception attached.
			this.Info(objectTypeName, query, useLock, isListSearch, null);
		}

		public void Info(string objectTypeName, string query, bool useLock, bool isListSearch, Exception exception)
		{
			if (this.IsInfoEnabled)
			{
				// For example, objectTypeName Order with useLock true and isListSearch false gives
				// the message Database timeout on Order; useLock=True, isListSearch=False.
				LoggingEvent loggingEvent = new LoggingEvent(ThisDeclaringType, this.Logger.Repository, this.Logger.Name, Level.Info, $"Database timeout on {objectTypeName}; useLock={useLock}, isListSearch={isListSearch}", exception);
				// The user is resolved at log time; with no current context StaffId is stored as
				// null.
				var userId = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context?.CurrentUserInfo.StaffId;
				loggingEvent.Properties["StaffId"] = userId;
				loggingEvent.Properties["ObjectTypeName"] = objectTypeName;
				loggingEvent.Properties["Query"] = query;
				// The flags are stored as 1 or 0, not as booleans.
				loggingEvent.Properties["UseLock"] = useLock ? 1 : 0;
				loggingEvent.Properties["ListSearch"] = isListSearch ? 1 : 0;
				this.Logger.Log(loggingEvent);
			}
		}
	}

	/// <summary>
	/// Used to get a <see cref="ITimeoutLog">ITimeoutLog</see>.
	/// </summary>
	public class TimeoutLogManager
	{
		private TimeoutLogManager(){}

		public static ITimeoutLog GetLogger()
		{
			var logger = LoggerManager.GetLogger(Assembly.GetCallingAssembly(), "TimeoutLogger");
			return (ITimeoutLog)WrapperMap.GetWrapper(logger);
		}

		private static readonly WrapperMap WrapperMap = new WrapperMap(logger => new TimeoutLogImpl(logger));
	}
}
