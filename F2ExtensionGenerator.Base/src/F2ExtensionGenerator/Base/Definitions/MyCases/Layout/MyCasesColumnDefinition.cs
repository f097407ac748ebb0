/*
 * Generates the code for a column that is bound to a query output by field name, and checks that
 * binding.
 */
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.ErrorHandling;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  /// <summary>
  /// A table column showing one output of the element's query.
  /// </summary>
  public class MyCasesColumnDefinition : MyCasesLayoutBaseDefinition
  {
    [XmlAttribute("Title")]
    public string Title { get; set; }

    [XmlText]
    public string FieldName { get; set; }

    public override string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      return $"new MyCasesColumn({args.EscapeForCSharpString(Title)}, {args.EscapeForCSharpString(FieldName)}, {args.EscapeForCSharpString(CssClass)})";
    }

    public override void Check(LayoutCheckArgs args)
    {
      // This runs only inside a query element; with no current query, any field name passes. The
      // match uses exact, case-sensitive string equality.
      if (args.CurrentQuery != null && !args.CurrentQuery.Outputs.Any(o => o.FieldName == FieldName))
        args.Errors.Add(new ValidationException($"Column '{FieldName}' is not an output of the query '{args.CurrentQuery.Name}'."));
    }

    public override void Setup(LayoutSetupArgs args)
    {
    }
  }
}
