/*
 * Asks with a stored prompt, picked by id, and the parameter object whose values fill that
 * prompt's tokens.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;
using Parameters;

public class CAIAskArgs
{
  public CAIAskArgs(long promptId, CAIPromptParameters parameters)
  {
    PromptId = promptId;
    Parameters = parameters;
  }

  [Obsolete("For serialization purposes only")]
  public CAIAskArgs() {}

  public long PromptId { get; set; }

  public CAIPromptParameters Parameters { get; set; }
}
