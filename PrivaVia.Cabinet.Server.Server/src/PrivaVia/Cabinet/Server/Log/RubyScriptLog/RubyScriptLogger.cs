/*
 * Wraps the RubyScriptLogger log4net logger so info and error messages carry the script file name,
 * and hands out that wrapper through a WrapperMap.
 */
using log4net;
using log4net.Core;
using log4net.Plugin;
using System;
using System.Reflection;

namespace PrivaVia.Cabinet.Server.Log.RubyScriptLog
{
	/// <summary>
	/// Implementation of <see cref="IRubyScriptLog"/>.
	/// </summary>
	public class RubyScriptLogImpl : LogImpl, IRubyScriptLog
	{
		/// <summary>
		/// Passed to each event as the stack boundary, so log4net's location information skips this
		/// wrapper's frames.
		/// </summary>
		private static readonly Type ThisDeclaringType = typeof (RubyScriptLogImpl);

		public RubyScriptLogImpl(ILogger logger) : base(logger)
		{
		}

		public void Info(string fileName, object message)
		{
			if (this.IsInfoEnabled)
			{
				LoggingEvent loggingEvent = new LoggingEvent(ThisDeclaringType, this.Logger.Repository, this.Logger.Name, Level.Info, message, null);
				// The file name is stored under the property name Case, which a layout or appender
				// must use to read it.
				loggingEvent.Properties["Case"] = fileName;
				this.Logger.Log(loggingEvent);
			}
		}

		public void Error(string fileName, object message)
		{
			if (this.IsErrorEnabled)
			{
				LoggingEvent loggingEvent = new LoggingEvent(ThisDeclaringType, this.Logger.Repository, this.Logger.Name, Level.Error, message, null);
				loggingEvent.Properties["Case"] = fileName;
				this.Logger.Log(loggingEvent);
			}
		}
	}

	/// <summary>
	/// Used to get a <see cref="IRubyScriptLog">IRubyScriptLog</see>.
	/// </summary>
	public class RubyScriptLogManager
	{
		private RubyScriptLogManager(){}

		public static IRubyScriptLog GetLogger()
		{
			// The calling assembly selects the log4net repository from which the named logger is
			// taken.
			var logger = LoggerManager.GetLogger(Assembly.GetCallingAssembly(), "RubyScriptLogger");
			return (IRubyScriptLog)WrapperMap.GetWrapper(logger);
		}

		private static readonly WrapperMap WrapperMap = new WrapperMap(logger => new RubyScriptLogImpl(logger));
	}
}
