/*
 * Base for GET requests: builds the configured request, fetches the reply body as a string with
 * WebException logging, optionally logs the payload, and deserializes it into TResponse via
 * RequesterBase.
 */
using System;
using PrivaVia.Utility;
using Ramone;

namespace PrivaVia.NgDP.Sending
{
	public abstract class GetterBase<TResponse> : RequesterBase<TResponse> where TResponse : class
	{
		public GetterBase(ISendConfiguration config) : base(config) { }

		public TResponse Get()
		{
			Request request = BuildRequest();

			string responseBody = SendingUtil.ExecuteWithWebErrorLogging(() =>
			{
				using (Response<string> response = request.Get<string>())
					return response.Body;
			}, Logger);

			if (Config.LogAllPayloads) Logger.Debug("Received response:" + Environment.NewLine + responseBody);
			return Deserialize(responseBody);
		}
	}
}
