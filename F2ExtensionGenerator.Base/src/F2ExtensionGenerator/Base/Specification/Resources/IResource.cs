/*
 * Contract for a named, typed resource that can act as a variable. It writes its initialization
 * code and JavaScript loading code for a process into a StringBuilder.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Variables;
using System;
using System.Text;

namespace F2ExtensionGenerator.Base.Specification.Resources
{
  public interface IResource
  {
    string Name { get; }
    ExpressionType Type { get; }

    Variable AsVariable();
    void BuildInitializationCode(StringBuilder sb, int indent, string processName);
    void BuildJavaScriptLoadCode(StringBuilder sb, int indent, string processName);
  }
}
