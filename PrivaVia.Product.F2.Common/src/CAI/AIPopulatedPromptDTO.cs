/*
 * Pairs a prompt definition with its filled-in text; both properties are get-only, so only the
 * public constructor sets them.
 */
namespace PrivaVia.Product.F2.Common.CAI;

public class AIPopulatedPromptDTO
{
  private AIPopulatedPromptDTO() {}

  public AIPopulatedPromptDTO(string populatedPrompt, AIPromptDTO prompt)
  {
    PopulatedPrompt = populatedPrompt;
    Prompt = prompt;
  }

  public string PopulatedPrompt { get; }
  public AIPromptDTO Prompt { get; }
}
