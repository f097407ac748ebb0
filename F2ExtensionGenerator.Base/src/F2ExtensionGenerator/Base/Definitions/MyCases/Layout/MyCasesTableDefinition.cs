/*
 * Describes a table with a title, a CSS class, search and pagination flags and a column list. It
 * emits a MyCasesTable constructor call that lists each column's code, and it forwards Check and
 * Setup to every column.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public class MyCasesTableDefinition : MyCasesLayoutBaseDefinition
  {
    [XmlAttribute("Title")]
    public string Title { get; set; }

    /// <summary>
    /// Searchable and Pagination are false when the XML omits them, and they are emitted through
    /// args.ToBoolean.
    /// </summary>
    [XmlAttribute("Searchable")]
    public bool Searchable { get; set; }

    [XmlAttribute("Pagination")]
    public bool Pagination { get; set; }

    [XmlArray("Columns")]
    [XmlArrayItem("Column")]
    public List<MyCasesColumnDefinition> Columns { get; set; }

    public override string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      StringBuilder sb = new StringBuilder();
      // The first line gets no indent of its own because the caller has already written one before
      // appending this text. The closing brace then lines up with the opening one.
      sb.Append($"new MyCasesTable({args.EscapeForCSharpString(Title)}, {args.EscapeForCSharpString(CssClass)}, {args.ToBoolean(Searchable)}, {args.ToBoolean(Pagination)})\n{args.BuildIndent(indent)}{{\n");
      sb.Append(args.BuildIndent(indent)).Append("  Columns = new List<MyCasesColumn>\n");
      sb.Append(args.BuildIndent(indent)).Append("  {\n");
      foreach (var col in Columns)
        sb.Append(args.BuildIndent(indent + 2)).Append(col.BuildLayoutConstructor(indent + 2, args)).Append(",\n");
      sb.Append(args.BuildIndent(indent)).Append("  }\n");
      sb.Append(args.BuildIndent(indent)).Append("}");
      return sb.ToString();
    }

    public override void Check(LayoutCheckArgs args)
    {
      foreach (var col in Columns)
        col.Check(args);
    }

    public override void Setup(LayoutSetupArgs args)
    {
      foreach (var col in Columns)
        col.Setup(args);
    }
  }
}
