/*
 * Runs a delegate with debug logging before it and error logging if it fails, then rethrows the
 * exception unchanged. The action overload wraps its delegate in a function returning true, so
 * both overloads share the generic path.
 */
using System;
using System.Net;
using PrivaVia.Log;

namespace PrivaVia.ErrorHandling
{
	public static class ServiceErrorHandler
	{
		private static ILog Logger = LogManager.GetLogger(typeof(ServiceErrorHandler));

		public static void ExecuteWithErrorhandling(string startText, Action function, string errorText)
		{
			ExecuteWithErrorhandling(startText,
				() =>
				{
					function();
					return true;
				}, errorText);
		}

		public static T ExecuteWithErrorhandling<T>(string startText, Func<T> function, string errorText)
		{
			T retValue;
			var success = false;
			
			if (!string.IsNullOrEmpty(startText))
				Logger.Debug(startText);

            try
            {
                retValue = function();
                // success is set only after function returns, so the finally block logs errorText
                // only when an exception escaped.
                success = true;
            }
            catch (WebException e)
            {
	            // Only an HTTP response carries a StatusCode; otherwise the WebException's own
	            // Status is logged.
	            var response = e.Response as HttpWebResponse;
                if (response != null)
                    Logger.Error(string.Format("WebException thrown with message : '{0}', ResponseType: '{1}', Status: '{2}'", e.Message, e.Response, response.StatusCode), e);
                else
                    Logger.Error(string.Format("WebException thrown with message : '{0}', ResponseType: '{1}', Status: '{2}'", e.Message, e.Response, e.Status), e);
                // A bare throw keeps the original stack trace.
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Unexpected Exception thrown: {0}", e));
                throw;
            }
            finally
			{
				if (!success && !string.IsNullOrEmpty(errorText))
					Logger.Error(errorText);
			}
			return retValue;
		}
	}
}
