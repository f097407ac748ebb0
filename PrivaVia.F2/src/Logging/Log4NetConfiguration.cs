using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Ext.Json.Util.Env;
using log4net.Util;
using log4net.Util.TypeConverters;
using PrivaVia.Configuration;
using PrivaVia.Database;
using PrivaVia.F2.Configuration;
using PrivaVia.Log4net;
using PrivaVia.Utility;

namespace PrivaVia.F2.Logging
{
	/// <summary>
	/// Sets log4net global properties from ServerMeta.config and app settings, then loads
	/// log4net.config, which reads them as pattern values.
	/// </summary>
	public static class Log4NetConfiguration
	{
		/// <summary>
		/// Konfigurerer log4net med passende konfiguration for alle F2-applikationer.
		/// </summary>
		/// <param name="applicationName">Navnet på applikationen. Hvis null bruges værdien i app settings eller eksekverbar filnavn uden filetypen (fx. ".exe").</param>
		public static void Configure (string applicationName = null)
		{
			// Any failure goes only to Trace, because log4net may not be working yet, so startup
			// carries on without logging.
			try
			{
				// This must run first, since the LoggingAppSettings values read below come from
				// these app settings.
				AppSettingsProvider.Initialize(ConfigurationManager.AppSettings);

				Log4netInitializer.Initialize();

				InitializeInternalLog4NetLogging();
				// The converters must be registered before XmlConfigurator runs, or pattern-string
				// values in log4net.config would not convert.
				RegisterConverters();

				// For using evnironment variables in log4net.onfig
				new EnvAccessBasic();

				// Retrive the settings from ServerMeta.config
				var serverMetaReader = ServerMetaUtils.GetServerMetaConfigReader();
				var resolvedApplicationName = ResolveApplicationNameForLog4Net(applicationName);
				var properties = GetBasicLoggingProperties(serverMetaReader, resolvedApplicationName);

				// SMTP settings
				SMTPSettingsFromServerMeta = ServerMetaUtils.GetSMTPSettings();

				// SMTPSettingsFromServerMeta must be assigned above, because the alert-mail check
				// reads it.
				var shouldDisableAlertMail = !AddAlertEmailProperties(serverMetaReader, resolvedApplicationName, properties);

				AddLoggingServerProperties(serverMetaReader, properties);

				// The SMTP values are written after the other properties, so a key with the same
				// name overwrites what was set before it.
				SMTPSettingsFromServerMeta.WriteSettingsTo(properties);

				SetPropertiesAndConfigure(properties);

				// The appender can only be disabled once it has been created, so this must come
				// after SetPropertiesAndConfigure.
				if (shouldDisableAlertMail)
					DisableAppender("AlertMailAppender");

				// Since we are already doing configuration of applicationname for logging in this method, it will also
				// be configured for database access. This is on purpose since the logging configuration relies on this
				// to do the configuration-work, that we would have to otherwise have to do in another place.
				DBHandler.ApplicationName = resolvedApplicationName;
			}
			catch (Exception e)
			{
				WriteErrorToTrace(e);
			}
		}

		/// <summary>
		/// Same as the configure step but catches errors, so that a bad reload never throws into
		/// callers such as EmailLogging.
		/// </summary>
		public static void SetPropertiesAndReconfigure(IDictionary<string, object> properties)
		{
			try
			{
				SetPropertiesAndConfigure(properties);
			}
			catch (Exception ex)
			{
				WriteErrorToTrace(ex);
			}
		}

		#region private members

		/// <summary>
		/// Gets the SMTPSettings that where read from server meta resource. Most be set before
		/// any call to AddAlertEmailProperties which reads this.
		/// Should only be used in Log4NetConfiguration.
		/// </summary>
		internal static SMTPSettings SMTPSettingsFromServerMeta
		{
			// Stays null until Configure has reached the SMTP step, and EmailLogging.Setup needs
			// it set by then.
			get;
			private set;
		}

		/// <summary>
		/// Retrives the basic properties for log4net from ServerMeta.config.
		/// </summary>
		/// <param name="serverMetaReader"></param>
		/// <param name="applicationName">The log4net applicationname that will be used to generate values for properites in log4net.config (like "ApplicationName" and "LogDir").</param>
		private static Dictionary<string, object> GetBasicLoggingProperties(AppSettingReader serverMetaReader, string applicationName)
		{
			var logDir = ResolveLogDir(serverMetaReader, applicationName);
			var properties = new Dictionary<string, object>
			{
				{ "ApplicationName", applicationName },
				{ "LogDir", logDir },
				{ "Customer", serverMetaReader?.GetOptionalSetting("Customer") },
				{ "Environment", serverMetaReader?.GetOptionalSetting("Environment") },
			};

			return properties;
		}

		/// <summary>
		/// Adds logging properties from ServerMeta.config relevant to the Alert Email Appender.
		/// These are the AlertMailReceiver and AlertMailSender.
		/// </summary>
		/// <param name="serverMetaReader"></param>
		/// <param name="applicationName"></param>
		/// <param name="properties">Dictionary the log4net properties are added to.</param>
		/// <returns>False if the Alert Email Appender should not be enabled.</returns>
		private static bool AddAlertEmailProperties(AppSettingReader serverMetaReader, string applicationName, Dictionary<string, object> properties)
		{
			// A null reader or a missing AlertMailReceiver gives a null list, so the check fails
			// and the appender is disabled.
			bool result;
			var alertMailReceivers = serverMetaReader?.GetOptionalSetting("AlertMailReceiver");
			var alertMailSender = serverMetaReader?.GetOptionalSetting("AlertMailSender");
			var emailAddresses = alertMailReceivers?.Split(',');
			result = EmailLogging.ValidForSendingEmail(emailAddresses, alertMailSender, SMTPSettingsFromServerMeta, out var invalidReason);
			if (result)
			{
				// The raw comma-separated string is stored, not the split array, so the appender
				// gets the receiver list exactly as configured.
				properties["AlertMailReceiver"] = alertMailReceivers;
				properties["AlertMailSender"] = alertMailSender;
			}

			return result;
		}

		/// <summary>
		/// Both an address and a whole-number port are needed. With "abc" as the port, no
		/// logging-server property is set at all.
		/// </summary>
		private static bool AddLoggingServerProperties(AppSettingReader serverMetaReader, Dictionary<string, object> properties)
		{
			var loggingServerAddress = serverMetaReader?.GetOptionalSetting("LoggingServer");
			var loggingServerPortStr = serverMetaReader?.GetOptionalSetting("LoggingServerPort");
			if (!string.IsNullOrEmpty(loggingServerAddress) && !string.IsNullOrWhiteSpace(loggingServerPortStr))
			{
				if (int.TryParse(loggingServerPortStr, out int loggingServerPort))
				{
					properties["LoggingServer"] = loggingServerAddress;
					properties["LoggingServerPort"] = loggingServerPort;
					return true;
				}
			}

			return false;
		}

		private static void WriteErrorToTrace(Exception e)
		{
			Trace.TraceError("Failed to initialize log4net: {0}", e.Message);
		}

		/// <summary>
		/// The properties must be in GlobalContext before Configure, because the config file reads
		/// them while it is loading.
		/// </summary>
		private static void SetPropertiesAndConfigure(IDictionary<string, object> properties)
		{
			// Keep in mind, log4net doesn't do any logging at this point then it's still settting up, so all access before
			// "Configure" is done should happen before any call to the logging-framework.
			foreach (var prop in properties)
				GlobalContext.Properties[prop.Key] = prop.Value;

			var configFile = ResolveLog4NetConfigFile();
			XmlConfigurator.Configure(new FileInfo(configFile));
		}

		private static void InitializeInternalLog4NetLogging()
		{
			// When the setting is empty this does nothing, and log4net's internal messages are not
			// written anywhere.
			if (!string.IsNullOrWhiteSpace(LoggingAppSettings.InternalLog4NetTraceFile))
			{
				// Enable internal debugging for getting the internal trace messages of log4net.
				// This might be useful in case it fails to log.
				// Check the log file, that the name of InternalLog4NetTraceFile points to
				LogLog.InternalDebugging = true;

				// The below tells System.Diagnostics.Trace to write any trace messages from log4net directly to the given file.
				Trace.Listeners.Add(new TextWriterTraceListener(LoggingAppSettings.InternalLog4NetTraceFile));
				// Flushes after every write so trace lines survive even if the process ends
				// abruptly.
				Trace.AutoFlush = true;
			}
		}

		private static void RegisterConverters()
		{
			ConverterRegistry.AddConverter(typeof(PatternStringBooleanConverter), new PatternStringBooleanConverter());
			ConverterRegistry.AddConverter(typeof(PatternStringIntegerConverter), new PatternStringIntegerConverter());
			ConverterRegistry.AddConverter(typeof(PatternStringIPAddressConverter), new PatternStringIPAddressConverter());
		}

		/// <summary>
		/// ApplicationName for log4net can be configured in various ways. This method decides how, by checking different places, returning the first non-null or non-empty value:
		/// 1. ApplicationName set in <see cref="LoggingAppSettings"/> 
		/// 2. If not found or empty in configuration, the parameter <paramref name="applicationName"/> is used
		/// 3. If still empty, the executable name will be used.
		/// </summary>
		private static string ResolveApplicationNameForLog4Net(string applicationName)
		{
			var loggingAppSettings = LoggingAppSettings.Log4NetApplicationName;
			var executableName = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly()?.Location);
			var names = new string[] { loggingAppSettings, applicationName, executableName };
			// First() throws if all three are blank, and Configure then catches it.
			return names.First(n => !string.IsNullOrWhiteSpace(n));
		}

		/// <summary>
		/// LogDir (directory for log files) is resolved as follows:
		/// 1. LogDir set in ServerMeta.config (a leading ~ is replaced with the directory of ServerMeta.config), combined with the application name.
		/// 2. If not found in ServerMeta.config, "Logs" will be used for the LogDir.
		/// </summary>
		/// <param name="serverMetaReader"></param>
		private static string ResolveLogDir(AppSettingReader serverMetaReader, string applicationName)
		{
			var logDir = serverMetaReader?.GetOptionalSetting("LogDir");
			if (string.IsNullOrWhiteSpace(logDir))
				return "Logs";

			// Only a leading ~ is intended, but Replace changes every ~ in the path.
			if (logDir?.StartsWith("~") == true)
			{
				// Replace ~ with the dir for ServerMeta.config (that will be the base dir of the script-host)
				var baseDir = Path.GetDirectoryName(serverMetaReader.ConfigFilePath);
				logDir = logDir.Replace("~", baseDir);
			}

			// Each application gets its own subfolder, for example "D:\\Logs" with "Web" gives
			// "D:\\Logs\\Web". The "Logs" fallback gets no subfolder.
			return Path.Combine(logDir, applicationName);
		}

		/// <summary>
		/// Log4Net.ConfigFile configures the path for the used Log4net.config file. It is resolved with the following priority:
		/// 1. If specified, use the set log4net.ConfigFile in <see cref="LoggingAppSettings"/>.
		/// 2. If not, "log4net.config" in the application-base directory is used.
		/// </summary>
		private static string ResolveLog4NetConfigFile()
		{
			var log4NetConfigFile = LoggingAppSettings.Log4NetConfigFile;
			// The default "~/log4net.config" is mapped relative to the application base directory.
			return FileUtils.MapPathToBaseDir(log4NetConfigFile, new BaseDirPathMapper());
		}

		private static void DisableAppender(string appenderName)
		{
			var appender = LogManager.GetRepository().GetAppenders().OfType<AppenderSkeleton>().FirstOrDefault(a => a.Name == appenderName);
			if (appender != null)
			{
				appender.Threshold = Level.Off;
				appender.ActivateOptions();
			}
		}

		#endregion private members
	}
}
