/*
 * Contract for turning method code into JavaScript or C# model code, given its target type,
 * parameters and record context.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using System.Collections.Generic;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
  public interface IMethodGenerator
  {
    string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord);
    string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord);
  }
}
