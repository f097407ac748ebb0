/*
 * Batches single-prompt delete requests; the list starts null.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System.Collections.Generic;

public class AIDeletePromptsArgs
{
  public List<AIDeletePromptArgs> Prompts { get; set; }
}
