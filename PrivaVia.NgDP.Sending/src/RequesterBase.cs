/*
 * Adds XML deserialization of the reply body to SenderBase; subclasses may override Deserialize,
 * and the as-cast returns null if the result is not a TResponse.
 */
using System.IO;
using PrivaVia.Utility;

namespace PrivaVia.NgDP.Sending
{
	public abstract class RequesterBase<TResponse> : SenderBase where TResponse : class
	{
		protected RequesterBase(ISendConfiguration config) : base(config)
		{ }

		protected virtual TResponse Deserialize(string responseBody)
		{
			using (var reader = new StringReader(responseBody))
			{
				return XmlSerializerSingleton.Deserialize(typeof(TResponse), reader) as TResponse;
			}
		}
	}
}
