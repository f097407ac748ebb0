/*
 * Describes a titled panel that wraps a single content item. It emits a MyCasesPanel constructor
 * call, adding a Content assignment only when content exists, and forwards Check and Setup to that
 * content.
 */
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using PrivaVia.ErrorHandling;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public class MyCasesPanelDefinition : MyCasesContentContainerBaseDefinition
  {
    [XmlAttribute("Title")]
    public string Title { get; set; }

    public override string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append($"new MyCasesPanel({args.EscapeForCSharpString(Title)}, {args.EscapeForCSharpString(CssClass)})\n{args.BuildIndent(indent)}{{\n");

      if (Content != null)
        sb.Append(args.BuildIndent(indent + 1)).Append($"Content = {Content.BuildLayoutConstructor(indent + 1, args)},\n");

      sb.Append(args.BuildIndent(indent)).Append("}");
      return sb.ToString();
    }

    public override void Check(LayoutCheckArgs args)
    {
      // Check and Setup call Content directly, so Content must be set when they run.
      Content.Check(args);
    }

    public override void Setup(LayoutSetupArgs args)
    {
      Content.Setup(args);
    }
  }
}
