/*
 * Settable result record: node and dispatch ids, a success flag and a message.
 */
namespace DigitalMail.Messages
{
	public class SendToDigitalMailReply
	{
		public long DossierNodeId { get; set; }

		public string DispatchId { get; set; }

		public string Message { get; set; }

		public bool Success { get; set; }
	}
}
