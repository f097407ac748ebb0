/*
 * Names, by Guid, the conversation whose streamed output is polled; same shape as
 * AIPollStreamingArgs.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;

public class CAIPollStreamingArgs
{
  [Obsolete("For serialization purposes only")]
  public CAIPollStreamingArgs()
  {
  }

  public CAIPollStreamingArgs(Guid conversationId)
  {
    ConversationId = conversationId;
  }

  public Guid ConversationId { get; set; }
}
