/*
 * Ramone response interceptor that logs each response's traceparent and tracestate headers through
 * a class-scoped logger.
 */
using PrivaVia.Log;
using Ramone;

namespace PrivaVia.NgDP.Sending
{
	public class ResponseIntercepter : IResponseInterceptor
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ResponseIntercepter));

		public void ResponseReady(ResponseContext response) => SendingUtil.LogTraceHeaders(response.Response.Headers, Logger);
	}
}
