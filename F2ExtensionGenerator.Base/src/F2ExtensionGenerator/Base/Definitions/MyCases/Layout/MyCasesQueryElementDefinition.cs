/*
 * Describes an element that shows the results of a named custom query in either a panel or a
 * table. Setup looks up QueryName among the extension's queries and must run before Check and
 * BuildLayoutConstructor, which read the resolved Query. Check validates the query reference, name
 * uniqueness and the choice of panel or table. It then checks the query and its display with that
 * query set as the current one.
 */
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using PrivaVia.ErrorHandling;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public class MyCasesQueryElementDefinition : MyCasesMetaElementBaseDefinition
  {
    [XmlAttribute("Query")]
    public string QueryName { get; set; }

    [XmlAttribute("MessageOnTooManyRows")]
    public string MessageOnTooManyRows { get; set; } = "Not all items are shown";

    [XmlAttribute("TextOnNoResult")]
    public string TextOnNoResult { get; set; }

    [XmlElement("Panel")]
    public MyCasesPanelDefinition Panel { get; set; }

    [XmlElement("Table")]
    public MyCasesTableDefinition Table { get; set; }

    protected CustomQueryDefinition Query { get; set; }

    public override string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append($"new MyCasesQueryElement({args.EscapeForCSharpString(Name)}, {args.EscapeForCSharpString(MessageOnError)}, {args.EscapeForCSharpString(MessageOnTooManyRows)}, {args.EscapeForCSharpString(TextOnNoResult)})\n{args.BuildIndent(indent)}{{\n");

      if (Panel != null)
        sb.Append(args.BuildIndent(indent + 1)).Append("Panel = ").Append(Panel.BuildLayoutConstructor(indent + 1, args)).Append(",\n");

      if (Table != null)
        sb.Append(args.BuildIndent(indent + 1)).Append("Table = ").Append(Table.BuildLayoutConstructor(indent + 1, args)).Append(",\n");

      // Query is emitted without a null test, so this step depends on Setup having found the
      // query.
      sb.Append(args.BuildIndent(indent + 1)).Append("Query = ").Append(Query.BuildLayoutConstructor(indent + 1, args)).Append(",\n");

      sb.Append(args.BuildIndent(indent)).Append("}");

      return sb.ToString();
    }

    public override void Check(LayoutCheckArgs args)
    {
      if (Query == null)
        args.Errors.Add(new ValidationException($"Unknown query reference '{QueryName}' in panel '{Name}'."));

      // Add returns false when the name was already recorded, which flags duplicates across all
      // QueryElements checked with the same args.
      if (!args.UsedQueryElementNames.Add(Name))
        args.Errors.Add(new ValidationException($"At least two QueryElements with name '{Name}' exist. The names need to be unique."));

      if (Table != null && Panel != null)
        args.Errors.Add(new ValidationException($"QueryElement with name '{Name}' have both a panel and a table. It can only have one of them."));
      if (Table == null && Panel == null)
        args.Errors.Add(new ValidationException($"QueryElement with name '{Name}' have neither a panel or a table. It needs excally one of them."));

      // CurrentQuery is swapped in so that nested content, such as NewReply, checks against this
      // query. It is then restored so that sibling and outer elements see the previous query.
      CustomQueryDefinition old = args.CurrentQuery;
      args.CurrentQuery = Query;
      Query?.Check(args);
      Table?.Check(args);
      Panel?.Check(args);
      args.CurrentQuery = old;
    }

    public override void Setup(LayoutSetupArgs args)
    {
      base.Setup(args);
      // FirstOrDefault leaves Query null when no query has that name, and Check then reports the
      // unknown reference.
      Query = args.Extension.Queries.FirstOrDefault(q => q.Name == QueryName);

      args.WithQuery(Query, () =>
      {
        Query?.Setup(args);
        Panel?.Setup(args);
        Table?.Setup(args);
      });
    }
  }
}
