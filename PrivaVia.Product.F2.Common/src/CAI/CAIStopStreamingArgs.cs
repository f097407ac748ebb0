/*
 * Names, by Guid, the conversation whose streaming is to be stopped.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;

public class CAIStopStreamingArgs
{
  [Obsolete("For serialization purposes only")]
  public CAIStopStreamingArgs()
  {
  }

  public CAIStopStreamingArgs(Guid conversationId)
  {
    ConversationId = conversationId;
  }

  public Guid ConversationId { get; set; }
}
