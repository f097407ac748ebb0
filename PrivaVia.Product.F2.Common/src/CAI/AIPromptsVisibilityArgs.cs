/*
 * Batch of visibility changes; the list starts empty, not null.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System.Collections.Generic;

public class AIPromptsVisibilityArgs
{
  public List<AIPromptVisibilityArgs> Prompts { get; set; } = new List<AIPromptVisibilityArgs>();
}
