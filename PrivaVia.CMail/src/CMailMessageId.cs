/*
 * Serializable wrapper around one message-id string.
 */
using System;

namespace PrivaVia.CMail
{
	[Serializable]
	public class CMailMessageId
	{
		public string MessageId { get; set; }

		public CMailMessageId()
		{
		}

		public CMailMessageId(string messageId)
		{
			MessageId = messageId;
		}

		public bool IsSameConversation(CMailMessageId compareTo)
		{
			// Plain string equality. A null `compareTo` throws.
			return MessageId == compareTo.MessageId;
        }
	}
}
