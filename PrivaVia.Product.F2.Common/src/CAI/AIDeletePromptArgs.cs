/*
 * Identifies one prompt to delete by its numeric id.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;

public class AIDeletePromptArgs
{
  [Obsolete("For serialization purposes only")]
  public AIDeletePromptArgs() {}

  public AIDeletePromptArgs(long id)
  {
    Id = id;
  }

  public long Id { get; set; }
}
