/*
 * Import batch of prompts to create plus visibility settings for standard prompts; both lists
 * start empty.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System.Collections.Generic;

public class CAIImportPromptsArgs
{
  public List<CAICreatePromptArgs> Prompts { get; set; } = new List<CAICreatePromptArgs>();

  public List<AIPromptVisibilityArgs> StandardPrompts { get; set; } = new List<AIPromptVisibilityArgs>();
}
