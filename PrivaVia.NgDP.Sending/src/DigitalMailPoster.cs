/*
 * Posts a digital mail as XML to the memos endpoint with its message UUID as a query parameter,
 * returning the deserialized Receipt.
 */
using System.Collections.Generic;
using static PrivaVia.NgDP.DigitalMail;
using Tavis.UriTemplates;

namespace PrivaVia.NgDP.Sending
{
	public class DigitalMailPoster : PosterWithResponseBase<DigitalMail, Receipt>
	{
		protected override UriTemplate ResourceUrl => new UriTemplate("apis/v1/memos/");
		protected override IDictionary<string, string> QueryParameters => new Dictionary<string, string> { {"memo-message-uuid", Body.MessageHeader.messageUUID } };

		public DigitalMailPoster(DigitalMail digitalMail, ISendConfiguration config) : base(digitalMail, config) { }

		protected override string GetSerializedBody() => Body.SerializeToString();

		/// <summary>
		/// Post serializes the request body before calling this, so whatever
		/// RemoveDocumentContentAndCprIds does to Body reaches only the logged text.
		/// </summary>
		protected override string GetSerializedBodyLogString()
		{
			Body.RemoveDocumentContentAndCprIds();
			return GetSerializedBody();
		}
	}
}
