/*
 * Accepts client performance entries, either one parsed entry or a block of JSON lines, and routes
 * each by two beta flags in shared settings. Command entries go to the APM client when
 * ClientLogCommands is on; when ClientLogWebService is on, entries also become log4net events
 * whose properties copy the entry's fields. Both flags are read anew for each entry, and nothing
 * happens unless Info logging is enabled.
 */
using System;
using PrivaVia.API;
using PrivaVia.Castle;
using PrivaVia.F2;
using PrivaVia.JWT;
using log4net;
using log4net.Core;
using log4net.Plugin;

using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.BetaMode;

namespace PrivaVia.Cabinet.Server.Log.PerformanceLog
{
	/// <summary>
	/// Implementation of <see cref="IPerformanceClientLog"/>.
	/// </summary>
	public class PerformanceClientLogImpl : LogImpl, IPerformanceClientLog
	{
		/// <summary>
		/// The service is resolved from the container on each access, so a flag change applies to
		/// the next entry.
		/// </summary>
		private ISharedSettingsService SharedSettingsService => ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>();

		private bool _commandsLoggingEnabled => SharedSettingsService.HasBetaFlagEnabled(BetaFlags.ClientLogCommands);

		/// <summary>
		/// This must be set before a command entry arrives while ClientLogCommands is enabled,
		/// because it is used without a null check.
		/// </summary>
		public static IAPMClient APMClient { get; set; }

		private bool _webServiceLoggingEnabled => SharedSettingsService.HasBetaFlagEnabled(BetaFlags.ClientLogWebService);

		private JwtUtility.NewtonsoftMapper jsonParser = new JwtUtility.NewtonsoftMapper();
		private static readonly Type ThisDeclaringType = typeof (PerformanceClientLogImpl);

		public PerformanceClientLogImpl(ILogger logger) : base(logger)
		{
		}

		/// <summary>
		/// Null values leave the property unset instead of storing null; entry.date is a DateTime,
		/// so LogTime is always set.
		/// </summary>
		private void setPropertyValueIf(LoggingEvent loggingEvent, string name, object value)
		{
			if (value != null)
				loggingEvent.Properties[name] = value;
		}

		public class ClientLogEntry : IAPMClientCommand
		{
			public DateTime date { get; set; }
			public string Method {get; set;}
			public string CommandGUID {get; set;}
			public string ClientCallGUID {get; set;}
			public long? ElapsedTime { get; set;}
			public string LogType { get; set;}
			public string CommandName { get; set;}
			public string Login { get; set;}
			public string StaffId { get; set;}
			public string LogOnUserLogin { get; set;}
			public string LogOnUserStaffId { get; set;}
			public string ExecutedVia { get; set; }
			public string ClientHostAddress { get; set; }

			public string UserRoles { get; set; }

			public string JobRole { get; set; }

			public string WindowType { get; set;}
		}

		/// <summary>
		/// Logs a message with the <see cref="ILog.Info(object,Exception)">Info</see> method. 
		/// </summary>
		/// <param name="entry">The client log entry to log</param>
		public void Info(ClientLogEntry entry)
		{
			if(IsInfoEnabled)
			{
				if (_commandsLoggingEnabled && entry.LogType == "Command")
				{
					APMClient.AddClientTransaction(entry);
				}

				if (_webServiceLoggingEnabled)
				{
					// A command entry without a CommandGUID is left out of the log4net output,
					// though it has already gone to the APM client above.
					if (entry.LogType == "Command" && entry.CommandGUID == null)
						return;

					// The message is empty; all content travels in the properties.
					LoggingEvent loggingEvent = new LoggingEvent(ThisDeclaringType, this.Logger.Repository, this.Logger.Name, Level.Info, "", null);

					// ClientCallGUID is always present, as an empty string when the entry has
					// none, unlike the other properties.
					if (entry.ClientCallGUID != null)
					{
						loggingEvent.Properties["ClientCallGUID"] = entry.ClientCallGUID;
					}
					else
					{
						loggingEvent.Properties["ClientCallGUID"] = "";
					}

					setPropertyValueIf(loggingEvent, "LogTime", entry.date);
					setPropertyValueIf(loggingEvent, "Message", entry.Method);
					setPropertyValueIf(loggingEvent, "CommandGUID", entry.CommandGUID);
					setPropertyValueIf(loggingEvent, "ElapsedTime", entry.ElapsedTime);
					setPropertyValueIf(loggingEvent, "LogType", entry.LogType);
					setPropertyValueIf(loggingEvent, "Login", entry.Login);
					setPropertyValueIf(loggingEvent, "StaffId", entry.StaffId);
					setPropertyValueIf(loggingEvent, "LogOnUserLogin", entry.LogOnUserLogin);
					setPropertyValueIf(loggingEvent, "LogOnUserStaffId", entry.LogOnUserStaffId);
					setPropertyValueIf(loggingEvent, "ExecutedVia", entry.ExecutedVia);
					setPropertyValueIf(loggingEvent, "UserRoles", entry.UserRoles);
					setPropertyValueIf(loggingEvent, "JobRole", entry.JobRole);
					setPropertyValueIf(loggingEvent, "WindowType", entry.WindowType);
					setPropertyValueIf(loggingEvent, "Name", entry.CommandName);
					this.Logger.Log(loggingEvent);
				}
			}
		}

		public void Info(string jsonLines)
		{
			// Checked first so a disabled logger skips parsing the whole block.
			if (!IsInfoEnabled)
				return;

			string line;
			var stringReader = new System.IO.StringReader(jsonLines);
			while((line = stringReader.ReadLine()) != null)
			{
				// Each line is parsed on its own; a line that parses to null is skipped.
				ClientLogEntry logEntry = jsonParser.Parse<ClientLogEntry>(line);
				if (logEntry != null)
					Info(logEntry);
			}
		}
	}
}
