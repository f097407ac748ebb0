using System;
using Newtonsoft.Json;
using static PrivaVia.NgDP.ReceiptCommand;

namespace PrivaVia.NgDP.Sending
{
	public class ReceiptCommand
	{
		[JsonProperty("messageUUID")]
		public string MessageUUID { get; set; }

		[JsonProperty("timeStamp")]
		public DateTime TimeStamp { get; set; }

		[JsonProperty("receiptStatus")]
		public string ReceiptStatus { get; set; }

		/// <summary>
		/// The status always starts as CompletedStatus, and a null message UUID throws.
		/// </summary>
		public ReceiptCommand(string messageUuid, DateTime timeStamp)
		{
			MessageUUID = messageUuid ?? throw new ArgumentNullException(nameof(messageUuid));
			TimeStamp = timeStamp;
			ReceiptStatus = CompletedStatus;
		}

		// For the XML serializer, which needs a parameterless constructor; JSON still uses the one above.
		private ReceiptCommand()
		{ }
	}
}
