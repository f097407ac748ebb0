/*
 * One poll result: a piece of streamed text, a flag for whether the stream is complete, and a
 * context string.
 */
namespace PrivaVia.Product.F2.Common.CAI;

public class AIPollStreamingDTO
{
  public AIPollStreamingDTO(string text, bool isComplete, string context)
  {
    Text = text;
    IsComplete = isComplete;
    Context = context;
  }

  public AIPollStreamingDTO()
  {
  }

  public string Text { get; set; }
  public bool IsComplete { get; set; }
  public string Context { get; set; }
}
