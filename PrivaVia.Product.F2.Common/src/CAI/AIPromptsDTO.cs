/*
 * List wrapper for returning prompts; the list may be null.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System.Collections.Generic;

public class AIPromptsDTO
{
  public List<AIPromptDTO>? Prompts { get; set; }
}
