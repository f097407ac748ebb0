/*
 * Rates one AI answer: the evaluation value plus the conversation id and request id that pick out
 * which response, in which conversation, it applies to.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;

public class CAIEvaluationArgs
{
  public CAIEvaluationArgs(AIEvaluationType evaluation, Guid conversationId, Guid requestId)
  {
    Evaluation = evaluation;
    ConversationId = conversationId;
    RequestId = requestId;
  }

  [Obsolete("For serialization purposes only")]
  public CAIEvaluationArgs() {}

  public AIEvaluationType Evaluation { get; set; }

  public Guid ConversationId { get; set; }

  public Guid RequestId { get; set; }
}
