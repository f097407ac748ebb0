/*
 * Ask request: the prompt held by the base class plus the name of the system it is addressed to.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;

public class AIAskArgs : AIBaseArgs
{
  public AIAskArgs(string systemName, string prompt) : base(prompt)
  {
    SystemName = systemName;
  }

  [Obsolete("For serialization purposes only")]
  public AIAskArgs() {}

  public string SystemName { get; set; }
}
