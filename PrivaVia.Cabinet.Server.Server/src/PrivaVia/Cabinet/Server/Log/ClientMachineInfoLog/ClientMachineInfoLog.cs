/*
 * Reads the clientMachineInfoSettings section and uses it to log the WMI values and ping time a
 * client reports, and to decide whether that login may go ahead. ReadClientMachineLogConfig copies
 * the section into a ClientMachineLogConfig on every call, and LogAndCheckClientMachineInfo
 * consumes that copy. Each configured value is looked up in the client's list by WMI class and
 * property and tested through CheckCondition. A matching deny condition returns false with one
 * message; warnings and a slow ping are joined into the message while the login still returns
 * true.
 */
using log4net;
using PrivaVia.Cabinet.Server.Log.PerformanceLog;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using System.Configuration;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace PrivaVia.Cabinet.Server.Log.ClientMachineInfoLog
{
	public class ClientMachineInfoSection : System.Configuration.ConfigurationSection
	{
		/// <summary>
		/// When the section is not in the configuration file, a new default instance is returned,
		/// whose Enabled is true.
		/// </summary>
		public static ClientMachineInfoSection GetConfig()
		{
			return (ClientMachineInfoSection)System.Configuration.ConfigurationManager.GetSection("clientMachineInfoSettings") ?? new ClientMachineInfoSection();
		}

		[ConfigurationProperty("enabled", DefaultValue = true)]
		public bool Enabled { get { return (bool)this["enabled"]; } }

		[ConfigurationProperty("ping")]
		public PingElement Ping { get { return (PingElement)this["ping"]; } }

		[ConfigurationProperty("logValues")]
		[ConfigurationCollection(typeof(LogValuesCollection), AddItemName = "logValue")]
		public LogValuesCollection LogValues { get { return (LogValuesCollection)this["logValues"]; } }
	}

	public class PingElement : ConfigurationElement
	{
		[ConfigurationProperty("enabled", DefaultValue = true)]
		public bool Enabled { get { return (bool)this["enabled"]; } }

		[ConfigurationProperty("warningThreshold")]
		public uint WarningThreshold { get { return (uint)this["warningThreshold"]; } }

		[ConfigurationProperty("message")]
		public string Message { get { return this["message"] as string; } }
	}
	public class LogValuesCollection : ConfigurationElementCollection
	{
		public LogValueElement this[int index]
		{
			get { return this.BaseGet(index) as LogValueElement; }
			// Setting an index that already holds an element removes that element first, so the
			// new one takes its place.
			set
			{
				if (this.BaseGet(index) != null)
				{
					this.BaseRemoveAt(index);
				}
				this.BaseAdd(index, value);
			}
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new LogValueElement();
		}

		/// <summary>
		/// Elements are keyed by WMI class and property joined with a colon, for example class X
		/// and property Y give X:Y, so the value name plays no part in identity.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element)
		{
			LogValueElement logValueElement = (LogValueElement)element;
			return string.Format("{0}:{1}", logValueElement.WMIClass, logValueElement.Property);
		}
	}
	public class LogValueElement : ConfigurationElement
	{
		[ConfigurationProperty("WMIClass", IsRequired = true)]
		public string WMIClass { get { return this["WMIClass"] as string; } }

		[ConfigurationProperty("valueName")]
		public string ValueName { get { return this["valueName"] as string; } }

		[ConfigurationProperty("property", IsRequired = true)]
		public string Property { get { return this["property"] as string; } }

		[ConfigurationProperty("denyLogin")]
		public DenyLoginElement DenyLogin { get { return this["denyLogin"] as DenyLoginElement; } }

		[ConfigurationProperty("warning")]
		public WarningElement Warning { get { return this["warning"] as WarningElement; } }
	}

	public class DenyLoginElement : ConfigurationElement
	{
		[ConfigurationProperty("condition", IsRequired = true)]
		public string Condition { get { return this["condition"] as string; } }

		[ConfigurationProperty("message", IsRequired = true)]
		public string Message { get { return this["message"] as string; } }
	}

	public class WarningElement : ConfigurationElement
	{
		[ConfigurationProperty("condition", IsRequired = true)]
		public string Condition { get { return this["condition"] as string; } }

		[ConfigurationProperty("message", IsRequired = true)]
		public string Message { get { return this["message"] as string; } }
	}

	public class ClientMachineInfoHandler
	{
		/// <summary>
		/// Shorthand through which each configured message is passed together with the value that
		/// triggered it.
		/// </summary>
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		private static readonly IPerformanceLog performanceLogger = PerformanceLogManager.GetLogger();

		/// <summary>
		/// Returns null when the feature is disabled; the login check reads null as nothing to log
		/// and nothing to block.
		/// </summary>
		public static ClientMachineLogConfig ReadClientMachineLogConfig()
		{
			var conf = ClientMachineInfoSection.GetConfig();
			if (conf == null)
				return null;
			if (!conf.Enabled)
				return null;

			ClientMachineLogConfig clientMachineLogConfig = new ClientMachineLogConfig();

			// MeasurePing is set only when ping is enabled, but threshold and message are copied
			// either way.
			if (conf.Ping != null)
			{
				if (conf.Ping.Enabled)
					clientMachineLogConfig.MeasurePing = true;

				clientMachineLogConfig.PingThreshold = conf.Ping.WarningThreshold;
				clientMachineLogConfig.PingMessage = conf.Ping.Message;
			}

			foreach (LogValueElement le in conf.LogValues)
			{
				ClientMachineLogValue logValue = new ClientMachineLogValue();

				logValue.WMIClass = le.WMIClass;
				logValue.PropertyName = le.Property;
				logValue.ValueName = le.ValueName;

				// A deny or warning element without a condition, or with an empty one, leaves its
				// flag off, so the value is only logged.
				if (le.DenyLogin != null && !string.IsNullOrEmpty(le.DenyLogin.Condition))
				{
					logValue.DenyLogin = true;
					logValue.DenyLoginCondition = le.DenyLogin.Condition;
					logValue.DenyLoginMessage = le.DenyLogin.Message;
				}

				if (le.Warning != null && !string.IsNullOrEmpty(le.Warning.Condition))
				{
					logValue.Warning = true;
					logValue.WarningCondition = le.Warning.Condition;
					logValue.WarningMessage = le.Warning.Message;
				}

				clientMachineLogConfig.LogValues.Add(logValue);
			}
			return clientMachineLogConfig;
		}

		/// <summary>
		/// Returns false to refuse the login, with msg holding that single deny message; otherwise
		/// returns true, with msg holding the joined warnings and ping notice, or null when none
		/// applied.
		/// </summary>
		public static bool LogAndCheckClientMachineInfo(List<ClientMachineInfo> clientMachineInfo, double? pingTime, out string msg, UserInfo uinf)
		{
			msg = null;
			var conf = ReadClientMachineLogConfig();
			if (conf==null) return true;

			if (clientMachineInfo != null)
			{
				if(performanceLogger.IsInfoEnabled)
				{
					// Every configured value is logged before any condition is checked, with the
					// text not found when the client sent no matching entry, so a refused login is
					// still recorded.
					foreach (ClientMachineLogValue logValue in conf.LogValues)
					{
						ClientMachineInfo info = FindClientMachineInfo(logValue.WMIClass, logValue.PropertyName, clientMachineInfo);
						string value = info != null ? info.PropertyValue : "not found";
						string name = string.Format("ClientMachineInfo ({0}.{1})", logValue.WMIClass, logValue.PropertyName);
						performanceLogger.Info(uinf, name, 0, value);

					}
				}

				// Deny conditions run before warnings, so the first matching deny returns at once
				// and no warning text is built.
				foreach (ClientMachineLogValue logValue in conf.LogValues)
				{
					if (logValue.DenyLogin)
					{
						var denyClientInfo = FindClientMachineInfo(logValue.WMIClass, logValue.PropertyName, clientMachineInfo);
						// A configured value the client did not report can neither deny nor warn.
						if (denyClientInfo != null)
						{
							if (CheckCondition(logValue.DenyLoginCondition, denyClientInfo.PropertyValue))
							{
								msg = _(logValue.DenyLoginMessage, denyClientInfo.PropertyValue);
								return false;
							}
						}
					}
				}

				foreach (ClientMachineLogValue logValue in conf.LogValues)
				{
					if (logValue.Warning)
					{
						var warnClientInfo = FindClientMachineInfo(logValue.WMIClass, logValue.PropertyName, clientMachineInfo);
						if (warnClientInfo != null)
						{
							if (CheckCondition(logValue.WarningCondition, warnClientInfo.PropertyValue))
							{
								// Messages are separated by a blank line; the first one is
								// appended to a null msg, which concatenation treats as empty.
								if (!string.IsNullOrEmpty(msg))
									msg += "\n\n";
								msg += _(logValue.WarningMessage, warnClientInfo.PropertyValue);
							}
						}
					}
				}
			}

			// The ping is handled even when clientMachineInfo is null, but only after a login that
			// was not denied.
			if (pingTime != null)
			{
				if(performanceLogger.IsInfoEnabled)
					performanceLogger.Info(uinf, "PingTime", 0, pingTime.Value);

				// For example, a threshold of 200 and a ping of 250.12345 adds the ping message
				// with 250.123 from the 0.### format; a ping equal to the threshold adds nothing.
				if (conf.MeasurePing && pingTime.Value > conf.PingThreshold)
				{
					if (!string.IsNullOrEmpty(msg))
						msg += "\n\n";
					msg += _(conf.PingMessage, pingTime.Value.ToString("0.###"));
				}
			}

			return true;
		}

		/// <summary>
		/// Linear search returning the first entry whose class and property match exactly, case
		/// included, or null.
		/// </summary>
		private static ClientMachineInfo FindClientMachineInfo(string wmiClass, string propertyName, List<ClientMachineInfo> clientMachineInfo)
		{
			foreach (var cmi in clientMachineInfo)
				if (cmi.WMIClass == wmiClass && cmi.PropertyName == propertyName)
					return cmi;
			return null;
		}

		/// <summary>
		/// The condition is lowercased, so equal-to compares the condition text against the value
		/// ignoring case. Numeric forms do not match a value that is not a number, such as an
		/// empty one.
		/// </summary>
		private static bool CheckCondition(string condition, string propertyValue)
		{
			condition = condition.ToLower();
			// Each pattern needs a space right after its keyword, so greater-than-or-equal 5 fails
			// this test, because a hyphen follows greater-than, and is caught by the next one
			// instead.
			Regex regex = new Regex(@"^greater-than (?<conditionValue>.*)");
			Match match = regex.Match(condition);
			if (match.Success)
			{
				// The reported value is parsed with the current culture; Double.Parse throws
				// FormatException when the condition text is not a number. For example, less-than
				// 4096 with value 2048 gives true.
				if (!Double.TryParse(propertyValue, out double pV))
					return false;
				double cV = Double.Parse(match.Groups["conditionValue"].Value);

				return pV > cV;
			}
			regex = new Regex(@"^greater-than-or-equal (?<conditionValue>.*)");
			match = regex.Match(condition);
			if (match.Success)
			{
				if (!Double.TryParse(propertyValue, out double pV))
					return false;
				double cV = Double.Parse(match.Groups["conditionValue"].Value);

				return pV >= cV;
			}
			regex = new Regex(@"^less-than (?<conditionValue>.*)");
			match = regex.Match(condition);
			if (match.Success)
			{
				if (!Double.TryParse(propertyValue, out double pV))
					return false;
				double cV = Double.Parse(match.Groups["conditionValue"].Value);

				return pV < cV;
			}
			regex = new Regex(@"^less-than-or-equal (?<conditionValue>.*)");
			match = regex.Match(condition);
			if (match.Success)
			{
				if (!Double.TryParse(propertyValue, out double pV))
					return false;
				double cV = Double.Parse(match.Groups["conditionValue"].Value);

				return pV <= cV;
			}
			regex = new Regex(@"^equal-to (?<conditionValue>.*)");
			match = regex.Match(condition);
			if (match.Success)
			{
				string cV = match.Groups["conditionValue"].Value;

				return string.Equals(cV, propertyValue, StringComparison.OrdinalIgnoreCase);
			}
			regex = new Regex(@"^not-equal-to (?<conditionValue>.*)");
			match = regex.Match(condition);
			if (match.Success)
			{
				string cV = match.Groups["conditionValue"].Value;
				return !string.Equals(cV, propertyValue, StringComparison.OrdinalIgnoreCase);
			}

			// An unknown keyword throws, and the exception leaves LogAndCheckClientMachineInfo, so
			// a misspelt condition only surfaces when a client reports that value.
			throw new NotImplementedException("Unknown condition: " + condition);
		}
	}
}
