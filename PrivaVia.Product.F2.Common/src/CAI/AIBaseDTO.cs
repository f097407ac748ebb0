/*
 * Base for AI responses with conversation id, request id, response, history and warning text. One
 * constructor sets conversation id and response and leaves History null; the other sets response
 * and history and leaves ConversationId as Guid.Empty.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;

public abstract class AIBaseDTO
{
  public AIBaseDTO(Guid conversationId, string response)
  {
    ConversationId = conversationId;
    Response = response;
  }

  public AIBaseDTO(string response, string history)
  {
    Response = response;
    History = history;
  }

  [Obsolete("For serialization purposs only")]
  public AIBaseDTO() {}

  public Guid ConversationId { get; set; }
  public Guid RequestId { get; set; }
  public string Response { get; set; }
  public string History { get; set; }
  public string WarningMessage { get; set; }
}
