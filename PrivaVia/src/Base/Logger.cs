/*
 * Defines an abstract logging base. Its Log overloads gather an error number, message, stack
 * lines, exception type name and calling assembly name into a LogEvent, then pass it to
 * WriteLogEntry, which derived classes must implement. The three-argument number overload forwards
 * to the four-argument one with a null stack trace. The exception overload takes its error number
 * from the first entry in a PrivaViaApplicationException's Errors, and marks that exception as
 * Logged after writing. The static UnwindStackTrace helpers turn a StackTrace or an exception
 * chain into a list of text lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace PrivaVia.Base
{
	public abstract class Logger
	{
		#region inner class
		/// <summary>
		/// Plain data holder handed to WriteLogEntry; any property that is not set keeps its
		/// default of 0 or null.
		/// </summary>
		protected class LogEvent
		{
			private int errorNumber;
			private string message;
			private string additionalInf;
			private string exceptionClass;
			private string assemblyName;
			private LogType type;
			private List<string> stackTrace;

			public int ErrorNumber
			{
				get { return errorNumber; }
				set { errorNumber = value; }
			}
			public string Message
			{
				get { return message; }
				set { message = value; }
			}
			public string AdditionalInfo
			{
				get { return additionalInf; }
				set { additionalInf = value; }
			}
			public string ExceptionClass
			{
				get { return exceptionClass; }
				set { exceptionClass = value; }
			}
			public string AssemblyName
			{
				get { return assemblyName; }
				set { assemblyName = value; }
			}
			public LogType Type
			{
				get { return type; }
				set { type = value; }
			}
			public List<string> StackTrace
			{
				get { return stackTrace; }
				set { stackTrace = value; }
			}
		}
		#endregion

		public virtual void Log(int errorNumber, string logText, LogType logType, StackTrace stackTrace)
		{
			// Assembly.GetCallingAssembly is evaluated inside this method, so it names the
			// assembly whose code called this overload.
			this.WriteLogEntry(new LogEvent
			{
				ErrorNumber = errorNumber,
				Message = logText,
				StackTrace = UnwindStackTrace(stackTrace),
				ExceptionClass = null,
				AssemblyName = Assembly.GetCallingAssembly().GetName().Name,
				Type = logType,
				AdditionalInfo = null,
			});
		}

		public virtual void Log(int errorNumber, string logText, LogType logType)
		{
			this.Log(errorNumber, logText, logType, null);
		}

		public virtual void Log(Exception ex, string additionalInfo, LogType logType)
		{
			var it = new LogEvent();
			// Only a PrivaViaApplicationException with at least one error supplies ErrorNumber;
			// every other exception leaves it at 0.
			if(ex is PrivaVia.ErrorHandling.PrivaViaApplicationException cbEx)
			{
				if(cbEx.Errors.Count > 0)
				{
					it.ErrorNumber = cbEx.Errors[0].ErrorNumber;
				}
			}

			it.Message = ex.Message;
			it.StackTrace = UnwindStackTrace(ex);
			it.ExceptionClass = ex.GetType().FullName;
			it.AssemblyName = Assembly.GetCallingAssembly().GetName().Name;
			it.Type = logType;
			it.AdditionalInfo = additionalInfo;

			// Logged is set only after WriteLogEntry returns, so if writing throws, the exception
			// stays unmarked.
			WriteLogEntry(it);
			if(ex is PrivaVia.ErrorHandling.PrivaViaApplicationException cbApEx)
			{
				cbApEx.Logged = true;
			}
		}

		protected abstract void WriteLogEntry(LogEvent logEvent);

		/// <summary>
		/// Splits the trace text on Environment.NewLine and drops empty lines; a null trace yields
		/// null, not an empty list.
		/// </summary>
		public static List<string> UnwindStackTrace(StackTrace stackTrace)
		{
			return stackTrace == null ? null : new List<string>(
				stackTrace.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
		}

		/// <summary>
		/// For each exception in the chain, adds a "[FullTypeName]: message" header, then its stack
		/// lines or "{null StackTrace}", then "Inner: " followed by the same for the inner
		/// exception. A null exception returns null, but the recursion is only entered when an
		/// inner exception exists, so AddRange never receives null.
		/// </summary>
		public static List<string> UnwindStackTrace(Exception ex)
		{
			var result = new List<string>();
			if(ex == null)
				return null;
			result.Add("[" + ex.GetType().FullName + "]: " + ex.Message);
			if(ex.StackTrace == null)
			{
				result.Add("{null StackTrace}");
			}
			else
			{
				result.AddRange(ex.StackTrace.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
			}
			if(ex.InnerException != null)
			{
				result.Add("Inner: ");
				result.AddRange(UnwindStackTrace(ex.InnerException));
			}
			return result;
		}
	}
}
