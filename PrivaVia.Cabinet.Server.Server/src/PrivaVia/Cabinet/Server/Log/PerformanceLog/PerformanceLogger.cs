using System;
using System.Reflection;
using log4net;
using log4net.Core;
using log4net.Plugin;

using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Log.PerformanceLog
{
	/// <summary>
	/// Implementation of <see cref="IPerformanceLog"/>.
	/// </summary>
	public class PerformanceLogImpl : LogImpl, IPerformanceLog
	{
		private static readonly Type ThisDeclaringType = typeof (PerformanceLogImpl);

		public PerformanceLogImpl(ILogger logger) : base(logger)
		{
		}

		/// <summary>
		/// Logs a message with the <see cref="ILog.Info(object,Exception)">Info</see> method. 
		/// </summary>
		public void Info(UserInfo uinf, string logType, long milliseconds, object message)
		{
			this.Info(uinf, logType, milliseconds, message, null);
		}

		/// <summary>
		/// Logs a message with the <see cref="ILog.Info(object,Exception)">Info</see> method. 
		/// </summary>
		/// <param name="uinf">The currently active user</param>
		/// <param name="logType">The category of the log, i.e. which source it has</param>
		/// <param name="milliseconds">The duration in milliseconds</param>
		/// <param name="message">The message to log</param>
		/// <param name="t">The exception to log</param>
		public void Info(UserInfo uinf, string logType, long milliseconds, object message, Exception t)
		{
			if(this.IsInfoEnabled)
			{
				// ElapsedTime and LogType are set in both branches, so they are always present.
				// User fields come only with a user.
				LoggingEvent loggingEvent = new LoggingEvent(ThisDeclaringType, this.Logger.Repository, this.Logger.Name, Level.Info, message, t);

				if(uinf != null)
				{
					loggingEvent.Properties["ElapsedTime"] = milliseconds;
					loggingEvent.Properties["StaffId"] = uinf.StaffId;
					loggingEvent.Properties["Login"] = uinf.Login;

					// The LogOnUser fields are written only while impersonating, so their absence
					// means the session acts as itself.
					if(uinf.IsImpersonating)
					{
						loggingEvent.Properties["LogOnUserStaffId"] = uinf.LogOnUserStaffId;
						loggingEvent.Properties["LogOnUserLogin"] = uinf.LogOnUserLogin;
					}

					loggingEvent.Properties["ClientHostAddress"] = uinf.ClientHostAddress;
					loggingEvent.Properties["LogType"] = logType;

					// Links this entry to the client call through the CallGuid value held in the
					// logical thread context.
					loggingEvent.Properties["ClientCallGUID"] = log4net.LogicalThreadContext.Properties["CallGuid"];
				}
				else
				{
					loggingEvent.Properties["ElapsedTime"] = milliseconds;
					loggingEvent.Properties["LogType"] = logType;
				}

				this.Logger.Log(loggingEvent);
			}
		}
	}

	/// <summary>
	/// Used to get a <see cref="IPerformanceLog">IPerformanceLog</see>.
	/// </summary>
	public class PerformanceLogManager
	{
		private PerformanceLogManager(){}

		public static IPerformanceLog GetLogger()
		{
			var logger = LoggerManager.GetLogger(Assembly.GetCallingAssembly(), "PerformanceLogger");
			return (IPerformanceLog)WrapperMap.GetWrapper(logger);
		}

		/// <summary>
		/// This uses a separate logger name and wrapper map from GetLogger, so client and server
		/// entries can be routed apart.
		/// </summary>
		public static IPerformanceClientLog GetClientLogger()
		{
			var logger = LoggerManager.GetLogger(Assembly.GetCallingAssembly(), "ClientPerformanceLogger");
			return (IPerformanceClientLog)WrapperMapClient.GetWrapper(logger);
		}

		private static readonly WrapperMap WrapperMap = new WrapperMap(logger => new PerformanceLogImpl(logger));
		private static readonly WrapperMap WrapperMapClient = new WrapperMap(logger => new PerformanceClientLogImpl(logger));
	}
}
