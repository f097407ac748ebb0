/*
 * Base for POST requests whose reply body is discarded: Post builds the request, serializes Body
 * (XML unless overridden), optionally logs a separate log form of it, posts it and logs only the
 * returned status code.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PrivaVia.Utility;
using Ramone;

namespace PrivaVia.NgDP.Sending
{
	public abstract class PosterBase<TBody> : SenderBase where TBody : class
	{
		protected TBody Body { get; }

		public PosterBase(TBody body, ISendConfiguration config) : base(config)
		{
			Body = body;
		}

		protected virtual string GetSerializedBody()
		{
			using (StringWriter writer = new StringWriter())
			{
				PrivaVia.Utility.XmlSerializerSingleton.Serialize(writer, Body);
				return writer.ToString();
			}
		}

		protected virtual string GetSerializedBodyLogString() => GetSerializedBody();

		public async Task Post()
		{
			Request request = BuildRequest();
			// Serialized before the log string, because an override of GetSerializedBodyLogString
			// may alter Body, and that must not affect what is sent.
			var requestBody = GetSerializedBody();
			var requestBodyLogString = GetSerializedBodyLogString();

			if (Config.LogAllPayloads) Logger.Debug("About to send payload:" + Environment.NewLine + requestBodyLogString);

			var responseStatusCode = await SendingUtil.ExecuteWithWebErrorLoggingAsync(async () =>
			{
				using (Response response = await request.Async().Post(requestBody))
					return response.StatusCode;
			}, Logger);

			Logger.Debug($"Received response statuscode: {responseStatusCode}");
		}
	}
}
