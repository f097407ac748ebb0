using System;
using F2ExtensionGenerator.Base.Definitions.MyCases;
using F2ExtensionGenerator.Base.Specification;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;

namespace F2ExtensionGenerator
{
  /// <summary>
  /// Handed through the MyCases layout definitions before they are checked: the extension, the
  /// expression parser of its identifier scope and the query of the element being set up.
  /// </summary>
  public class LayoutSetupArgs
  {
    public MyCasesExtension Extension { get; private set; }
    public Func<string, Expr> ParseExpression { get; private set; }
    public CustomQueryDefinition CurrentQuery { get; private set; }

    public LayoutSetupArgs(MyCasesExtension extension, Func<string, Expr> parseExpression)
    {
      Extension = extension;
      ParseExpression = parseExpression;
    }

    /// <summary>
    /// Runs the action with the query as the current one, then restores the one before.
    /// </summary>
    public void WithQuery(CustomQueryDefinition query, Action action)
    {
      var old = CurrentQuery;
      CurrentQuery = query;
      try
      {
        action();
      }
      finally
      {
        CurrentQuery = old;
      }
    }
  }
}
