/*
 * Describes a row of cells. It emits a MyCasesRow constructor call with a Cells initializer that
 * lists each cell's code, and it runs Check and Setup on every cell in order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public class MyCasesRowDefinition : MyCasesLayoutBaseDefinition
  {
    [XmlElement("Cell")]
    public List<MyCasesCellDefinition> Cells { get; set; }

    public override string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      StringBuilder sb = new StringBuilder();
      // Each cell's code is placed at indent + 2 and followed by a comma, so the list keeps a
      // trailing comma that C# initializers allow.
      sb.Append($"new MyCasesRow({args.EscapeForCSharpString(CssClass)})\n");
      sb.Append(args.BuildIndent(indent)).Append("{\n");

      sb.Append(args.BuildIndent(indent)).Append("  Cells = new List<MyCasesCell>()\n");
      sb.Append(args.BuildIndent(indent)).Append("  {\n");
      foreach (var cell in Cells)
        sb.Append(args.BuildIndent(indent + 2)).Append(cell.BuildLayoutConstructor(indent + 2, args)).Append(",\n");
      sb.Append(args.BuildIndent(indent)).Append("  }\n");

      sb.Append(args.BuildIndent(indent)).Append("}");
      return sb.ToString();
    }

    public override void Check(LayoutCheckArgs args)
    {
      foreach (var cell in Cells)
        cell.Check(args);
    }

    public override void Setup(LayoutSetupArgs args)
    {
      foreach (var cell in Cells)
        cell.Setup(args);
    }
  }
}
