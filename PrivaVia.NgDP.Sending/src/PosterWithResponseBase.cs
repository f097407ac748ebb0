/*
 * Base for POST requests that expect an XML reply: Post builds the request, serializes Body,
 * optionally logs a log form of it, posts with WebException logging, then deserializes the reply
 * into TResponse.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PrivaVia.Utility;
using Ramone;

namespace PrivaVia.NgDP.Sending
{
	public abstract class PosterWithResponseBase<TBody, TResponse> : RequesterBase<TResponse> where TBody : class where TResponse : class
	{
		protected TBody Body { get; }

		public PosterWithResponseBase(TBody body, ISendConfiguration config) : base(config)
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

		public async Task<TResponse> Post()
		{
			Request request = BuildRequest();
			// Serialized before any log string is built, because an override of
			// GetSerializedBodyLogString may alter Body, and the sent payload must not reflect
			// that.
			var requestBody = GetSerializedBody();
			var requestBodyLogString = GetSerializedBodyLogString();

			if (Config.LogAllPayloads) Logger.Debug("About to send payload:" + Environment.NewLine + GetSerializedBodyLogString());

			string responseBody = await SendingUtil.ExecuteWithWebErrorLoggingAsync(async () =>
			{
				using (Response<string> response = await request.Async().Post<string>(requestBody))
					return response.Body;
			}, Logger);

			if (Config.LogAllPayloads) Logger.Debug("Received response:" + Environment.NewLine + responseBody);
			return Deserialize(responseBody);
		}
	}
}
