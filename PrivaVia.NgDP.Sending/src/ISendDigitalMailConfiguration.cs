/*
 * Extends the send settings with sender id, sender label and a reply flag.
 */
namespace PrivaVia.NgDP.Sending
{
	public interface ISendDigitalMailConfiguration : ISendConfiguration
	{
		string SenderId { get; }

		string SenderLabel { get; }

		bool RecipientCanReply { get; }
	}
}
