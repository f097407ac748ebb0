/*
 * Describes a text item with an optional link and help text. It emits a MyCasesText constructor
 * call and has nothing to check or set up.
 */
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public class MyCasesTextDefinition : MyCasesContentBaseDefinition
  {
    [XmlText]
    public string Text { get; set; }

    [XmlAttribute("LinkTo")]
    public string LinkTo { get; set; }

    [XmlAttribute("HelpText")]
    public string HelpText { get; set; }

    public override string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      // The arguments go in this order: text, link, CSS class, help text. This differs from the
      // property order.
      return $"new MyCasesText({args.EscapeForCSharpString(Text)}, {args.EscapeForCSharpString(LinkTo)}, {args.EscapeForCSharpString(CssClass)}, {args.EscapeForCSharpString(HelpText)})";
    }

    public override void Check(LayoutCheckArgs args)
    {
    }

    public override void Setup(LayoutSetupArgs args)
    {
    }
  }
}
