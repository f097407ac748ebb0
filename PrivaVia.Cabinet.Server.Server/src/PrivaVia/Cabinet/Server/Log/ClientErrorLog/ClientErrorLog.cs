using System;
using System.Reflection;
using log4net;
using log4net.Core;
using log4net.Plugin;


namespace PrivaVia.Cabinet.Server.Log.ClientErrorLog
{
	/// <summary>
	/// Implementation of <see cref="IClientErrorLog"/>.
	/// </summary>
	internal class ClientErrorLogImpl : LogImpl, IClientErrorLog
	{
		private static readonly Type ThisDeclaringType = typeof (ClientErrorLogImpl);

		public ClientErrorLogImpl(ILogger logger) : base(logger)
		{
		}

		/// <summary>
		/// Logs error which happened on a Windows client machine..
		/// </summary>
		/// <param name="staffId">Client machine user staff ID (or null).</param>
		/// <param name="clientErrorTime">Time of the error.</param>
		/// <param name="replyTo">Client machine user name (or null).</param>
		/// <param name="replyToEmail">Client machine user email (or null).</param>
		/// <param name="zipContents">ZIP archive attached to the error.</param>
		/// <param name="subject">Subject of the message.</param>
		/// <param name="message">Body of the message.</param>
		public void Error(int? staffId, DateTime clientErrorTime, string replyTo, string replyToEmail, byte[] zipContents, object subject, object message)
		{
			// This overload carries no exception and passes null through.
			this.Error(staffId,clientErrorTime, replyTo, replyToEmail, zipContents, subject, message, null);
		}

		/// <summary>
		/// Logs error which happened on a Windows client machine..
		/// </summary>
		/// <param name="staffId">Client machine user staff ID (or null).</param>
		/// <param name="clientErrorTime">Time of the error.</param>
		/// <param name="replyTo">Client machine user name (or null).</param>
		/// <param name="replyToEmail">Client machine user email (or null).</param>
		/// <param name="zipContents">ZIP archive attached to the error.</param>
		/// <param name="subject">Subject of the message.</param>
		/// <param name="message">Body of the message.</param>
		/// <param name="t">The exception to log, including its stack trace.
		/// </param>
		public void Error(int? staffId, DateTime clientErrorTime, string replyTo, string replyToEmail, byte[] zipContents, object subject, object message, Exception t)
		{
			if (this.IsErrorEnabled)
			{
				Logger.Log(GetLoggingEvent(Level.Error, staffId, clientErrorTime, replyTo, replyToEmail, zipContents, subject, message, t));
			}
		}

		private LoggingEvent GetLoggingEvent(Level level, int? staffId, DateTime clientErrorTime, string replyTo, string replyToEmail, byte[] zipContents, object subject, object message, Exception t)
		{
			LoggingEvent loggingEvent = new LoggingEvent(ThisDeclaringType, Logger.Repository, Logger.Name, level, message, t);

			// The values are stored even when null; only the zip archive is left out when it is
			// null or empty.
			loggingEvent.Properties["StaffId"] = staffId;
			loggingEvent.Properties["ClientErrorTime"] = clientErrorTime;
			loggingEvent.Properties["ReplyTo"] = replyTo;
			loggingEvent.Properties["ReplyToEmail"] = replyToEmail;
			loggingEvent.Properties["Subject"] = subject;
			// An empty zip array leaves out the ZipFileContents property, the same as null.
			if (zipContents != null && zipContents.Length > 0)
			{
				loggingEvent.Properties["ZipFileContents"] = zipContents;
			}
			
			return loggingEvent;
		}
	}

	/// <summary>
	/// Used to get a <see cref="IClientErrorLog">IClientErrorLog</see>.
	/// </summary>
	public class ClientErrorLogManager
	{
		private ClientErrorLogManager(){}

		public static IClientErrorLog GetLogger()
		{
			var logger = LoggerManager.GetLogger(Assembly.GetCallingAssembly(), "ClientErrorLogger");
			return (IClientErrorLog)WrapperMap.GetWrapper(logger);
		}

		/// <summary>
		/// One ClientErrorLogImpl is cached per underlying logger.
		/// </summary>
		private static readonly WrapperMap WrapperMap = new WrapperMap(logger => new ClientErrorLogImpl(logger));
	}
}
