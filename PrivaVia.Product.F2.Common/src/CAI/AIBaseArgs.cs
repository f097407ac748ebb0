/*
 * Shared prompt holder for AI requests; the XmlInclude attributes let XmlSerializer read and write
 * both subclasses through this base type.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System.Xml.Serialization;

[XmlInclude(typeof(AIAskArgs))]
[XmlInclude(typeof(AITuneArgs))]
public abstract class AIBaseArgs
{
  public string Prompt { get; set; }

  protected AIBaseArgs() {}

  protected AIBaseArgs(string prompt)
  {
    Prompt = prompt;
  }
}
