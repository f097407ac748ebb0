/*
 * Logs each request through a caller-supplied delegate, once when its headers are ready and once
 * after its data is sent. Both messages take the address text from an overridable method.
 */
using System;
using Ramone;

namespace PrivaVia.Ramone
{
	public class RequestLogger : IRequestInterceptor
	{
		private Action<string> Logger { get; set; }

		public RequestLogger(Action<string> logger)
		{
			Logger = logger;
		}

		private string GetRequestUriLogString(RequestContext context)
		{
			return GetRequestUriLogString(context.Request.RequestUri);
		}

		/// <summary>
		/// By default this returns the full URI; subclasses can override it to change how addresses
		/// appear in both messages.
		/// </summary>
		protected virtual string GetRequestUriLogString(Uri requestUri)
		{
			return requestUri.ToString();
		}

		public void HeadersReady(RequestContext context)
		{
			Logger($"Opening request to {GetRequestUriLogString(context)}.");
		}

		public void DataSent(RequestContext context)
		{
			// The string comparison is case-sensitive, so a method written "get" falls into the
			// else branch and logs a content length and type.
			if (context.Request.Method.Equals("GET") || context.Request.Method.Equals("DELETE"))
				Logger($"{context.Request.Method}: Sent to {GetRequestUriLogString(context)}.");
			else
				Logger(
					$"{context.Request.Method}: Transfered {context.Request.ContentLength} bytes to {GetRequestUriLogString(context)} with media type '{context.Request.ContentType}'.");
		}
	}
}
