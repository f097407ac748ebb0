/*
 * Tune request: the base prompt plus the target system name, the conversation to continue and its
 * history text, all set by the non-obsolete constructor.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;

public class AITuneArgs : AIBaseArgs
{
  public AITuneArgs(string systemName, Guid conversationId, string prompt, string history) : base(prompt)
  {
    SystemName = systemName;
    ConversationId = conversationId;
    History = history;
  }

  [Obsolete("For serialization purposes only")]
  public AITuneArgs() {}

  public string SystemName { get; set; }
  public Guid ConversationId { get; set; }
  public string History { get; set; }
}
