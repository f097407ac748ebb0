/*
 * Tune request without a system name: the conversation to continue, the new prompt and the history
 * text.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;

public class CAITuneArgs
{
  [Obsolete("For serialization purposes only")]
  public CAITuneArgs() {}

  public CAITuneArgs(Guid conversationId, string prompt, string history)
  {
    Prompt = prompt;
    ConversationId = conversationId;
    History = history;
  }

  public Guid ConversationId { get; set; }

  public string Prompt { get; set; }

  public string History { get; set; }
}
