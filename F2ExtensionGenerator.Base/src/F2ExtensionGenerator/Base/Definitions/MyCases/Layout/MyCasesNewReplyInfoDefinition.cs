/*
 * Emits a MyCasesNewReplyInfo constructor call. Setup puts in a default confirmation text when
 * none is given, and nothing is checked.
 */
using System.Xml.Serialization;

using PrivaVia.ErrorHandling;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public class MyCasesNewReplyInfoDefinition : MyCasesContentBaseDefinition
  {
    [XmlText]
    public string Text { get; set; }

    public override string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      return $"new MyCasesNewReplyInfo({args.EscapeForCSharpString(Text)}, {args.EscapeForCSharpString(CssClass)})";
    }

    public override void Check(LayoutCheckArgs args)
    {
    }

    public override void Setup(LayoutSetupArgs args)
    {
      // Setup must run before BuildLayoutConstructor for the default text to reach the emitted
      // code.
      if (string.IsNullOrEmpty(Text))
        Text = "Thank you for your submission. It will appear on the list below, when processing has completed.";
    }
  }
}
