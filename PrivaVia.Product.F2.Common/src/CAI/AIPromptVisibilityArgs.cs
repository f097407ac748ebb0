/*
 * Sets the visibility of one prompt, found by its external id rather than its numeric id.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;

public class AIPromptVisibilityArgs
{
  public AIPromptVisibilityArgs(string externalId, AIVisibilityType visibility)
  {
    ExternalId = externalId;
    Visibility = visibility;
  }

  [Obsolete("For serialization purposes only")]
  public AIPromptVisibilityArgs() {}

  public string ExternalId { get; set; }
  public AIVisibilityType Visibility { get; set; }
}
