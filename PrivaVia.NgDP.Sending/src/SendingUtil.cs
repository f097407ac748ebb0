/*
 * Helpers for diagnosing NgDP calls: LogTraceHeaders writes W3C trace-context headers to a log,
 * GetWebExceptionMessage picks the most useful error text from a failure, and the two Execute
 * wrappers run an HTTP action, log a warning with that text on WebException and rethrow.
 */
using PrivaVia.Log;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace PrivaVia.NgDP.Sending
{
	public static class SendingUtil
	{
		public static void LogTraceHeaders(WebHeaderCollection headers, ILog logger)
		{
			string traceParent = headers["traceparent"];
			logger.Debug(traceParent == null ? "Response did not contain a traceparent header." : $"Response traceparent header: {traceParent}");

			string traceState = headers["tracestate"];
			logger.Debug(traceState == null ? "Response did not contain a tracestate header." : $"Response tracestate header: {traceState}");
		}

		public static string GetWebExceptionMessage(Exception ex, ILog logger)
		{
			// Non-web failures, or web failures without a response, fall back to the exception
			// message; otherwise the server's response body is preferred when it is not blank.
			if (ex is not WebException webEx || webEx.Response == null) return ex.Message;

			LogTraceHeaders(webEx.Response.Headers, logger);

			string responseBody = null;
			using (StreamReader reader = new StreamReader(webEx.Response.GetResponseStream()))
			{
				responseBody = reader.ReadToEnd();
			}

			if (string.IsNullOrWhiteSpace(responseBody)) return ex.Message;

			return responseBody;
		}

		public static T ExecuteWithWebErrorLogging<T>(Func<T> action, ILog logger)
		{
			try
			{
				return action.Invoke();
			}
			catch (WebException ex)
			{
				string errorMessage = GetWebExceptionMessage(ex, logger);
				logger.Warn("Received WebException when contacting NgDP:" + Environment.NewLine + errorMessage);
				// A bare throw keeps the original stack trace; exceptions other than WebException
				// pass through without being logged here.
				throw;
			}
		}

		public static async Task<T> ExecuteWithWebErrorLoggingAsync<T>(Func<Task<T>> action, ILog logger)
		{
			try
			{
				return await action.Invoke();
			}
			catch (WebException ex)
			{
				string errorMessage = GetWebExceptionMessage(ex, logger);
				logger.Warn("Received WebException when contacting NgDP:" + Environment.NewLine + errorMessage);
				throw;
			}
		}
	}
}
