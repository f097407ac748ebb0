/*
 * Posts a receipt command as JSON to the receipt endpoint of the memo named by its message UUID,
 * replacing the base class's XML content type and serialization.
 */
using Newtonsoft.Json;
using Tavis.UriTemplates;

namespace PrivaVia.NgDP.Sending
{
	public class ReceiptCommandPoster : PosterBase<ReceiptCommand>
	{
		protected override UriTemplate ResourceUrl
		{
			get
			{
				var template = new UriTemplate("apis/v1/memos/{messageUUID}/receipt");
				template.SetParameter("messageUUID", Body.MessageUUID);
				return template;
			}
		}

		protected override bool UseXml => false;

		public ReceiptCommandPoster(ReceiptCommand businessReceipt, ISendConfiguration config) : base(businessReceipt, config)
		{}

		protected override string GetSerializedBody() => JsonConvert.SerializeObject(Body);
	}
}
