/*
 * Describes one external query in a MyCases definition and turns it into generated C# that builds
 * a MyCasesQuery with its inputs and outputs. Setup passes straight through to the outputs, and
 * Check does too after checking for a missing Url. Secret is not read from XML, so it must be
 * assigned before BuildLayoutConstructor runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using F2ExtensionGenerator.Base.Definitions.MyCases.Layout;
using PrivaVia.ErrorHandling;

namespace F2ExtensionGenerator.Base.Definitions.MyCases
{
  /// <summary>
  /// A query to an external service that returns the rows shown by a MyCases element; its
  /// outputs name the columns of a row.
  /// </summary>
  public class CustomQueryDefinition : IMyCasesLayoutConstructor, IMyCasesRequiresCheck, IMyCasesRequiresSetup
  {
    [XmlAttribute("Name")]
    public string Name { get; set; }

    [XmlAttribute("Url")]
    public string Url { get; set; }

    [XmlArray("Inputs")]
    [XmlArrayItem("Input")]
    public List<InputDefinition> Inputs { get; set; } = new List<InputDefinition>();

    [XmlArray("Outputs")]
    [XmlArrayItem("Output")]
    public List<MyCasesOutputDefinition> Outputs { get; set; } = new List<MyCasesOutputDefinition>();

    /// <summary>
    /// The JWT secret of the CustomQueries element, shared by all its queries.
    /// </summary>
    [XmlIgnore]
    public string Secret { get; set; }

    public string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      // Each input becomes a pair of service parameter and field name, and the field name fills in
      // for a missing ServiceParameter. For example, FieldName Status with no ServiceParameter
      // gives a pair whose two sides both come from Status. Outputs are written two indent levels
      // deeper than the query.
      return $"new MyCasesQuery({args.EscapeForCSharpString(Name)}, {args.EscapeForCSharpString(Url)}, {args.EscapeForCSharpString(Secret)})\n{args.BuildIndent(indent)}{{\n" +
        args.BuildIndent(indent + 1) + "Inputs = new List<KeyValuePair<string, string>> { " +
        string.Join(", ", Inputs.Select(i => $"new KeyValuePair<string, string>({args.EscapeForCSharpString(i.ServiceParameter ?? i.FieldName)}, {args.EscapeForCSharpString(i.FieldName)})")) + " },\n" +
        args.BuildIndent(indent + 1) + "Outputs = new List<MyCasesOutput>\n" + args.BuildIndent(indent + 1) + "{\n" +
        string.Join(",\n", Outputs.Select(o => o.BuildLayoutConstructor(indent + 2, args))) + "\n" +
        args.BuildIndent(indent + 1) + "}\n" + args.BuildIndent(indent) + "}";
    }

    public void Check(LayoutCheckArgs args)
    {
      // Errors are collected rather than thrown, so every output is still checked after a missing
      // Url.
      if (string.IsNullOrEmpty(Url))
        args.Errors.Add(new ValidationException($"Query '{Name}' has no Url."));
      foreach (var output in Outputs)
        output.Check(args);
    }

    public void Setup(LayoutSetupArgs args)
    {
      foreach (var output in Outputs)
        output.Setup(args);
    }
  }
}
