/*
 * Names, by Guid, the conversation whose streamed AI output is being polled.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;

public class AIPollStreamingArgs
{
  public AIPollStreamingArgs(Guid conversationId)
  {
    ConversationId = conversationId;
  }

  [Obsolete("For serialization purposes only")]
  public AIPollStreamingArgs()
  {
  }

  public Guid ConversationId { get; set; }
}
