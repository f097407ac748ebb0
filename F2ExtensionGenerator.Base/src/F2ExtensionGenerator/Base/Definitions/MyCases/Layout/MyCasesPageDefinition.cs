/*
 * Describes one page: its meta elements, its back link and an optional page data query.
 * BuildLayoutConstructor emits a MyCasesPage constructor call whose initializer lists the emitted
 * code of every meta element. When PageDataQuery is set, it also adds a Query assignment. Check
 * and Setup run the base class step first and then each meta element in order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public class MyCasesPageDefinition : MyCasesPageBaseDefinition, IMyCasesRequiresCheck, IMyCasesRequiresSetup, IMyCasesLayoutConstructor
  {
    /// <summary>
    /// Each item name maps to its own subclass of the abstract base.
    /// </summary>
    [XmlArrayItem("QueryElement", typeof(MyCasesQueryElementDefinition))]
    [XmlArrayItem("WaitingReplies", typeof(MyCasesWaitingRepliesDefinition))]
    public List<MyCasesMetaElementBaseDefinition> MetaElements { get; set; }

    [XmlAttribute("BackTo")]
    public string BackTo { get; set; }

    [XmlAttribute("BackButtonText")]
    public string BackButtonText { get; set; }

    public string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      StringBuilder sb = new StringBuilder();

      // Braces are doubled in the interpolated string so that literal braces open the object
      // initializer.
      sb.Append($"new MyCasesPage({args.EscapeForCSharpString(Name)}, {args.EscapeForCSharpString(Title)}, {args.EscapeForCSharpString(Description)}, {args.EscapeForCSharpString(BackTo)}, {args.EscapeForCSharpString(BackButtonText)})\n{args.BuildIndent(indent)}{{\n");
      sb.Append(args.BuildIndent(indent)).Append("  MetaElements = new List<MyCasesMetaElementBase>\n");
      sb.Append(args.BuildIndent(indent)).Append("  {\n");
      foreach (var mce in MetaElements)
        sb.Append(args.BuildIndent(indent + 2)).Append(mce.BuildLayoutConstructor(indent + 2, args)).Append(",\n");
      sb.Append(args.BuildIndent(indent)).Append("  },\n");

      // When there is no page data query, no Query assignment is emitted at all.
      if (PageDataQuery != null)
        sb.Append(args.BuildIndent(indent + 2)).Append("Query = ").Append(PageDataQuery.BuildLayoutConstructor(indent + 2, args)).Append(",\n");

      sb.Append(args.BuildIndent(indent)).Append("}");
      return sb.ToString();
    }

    public override void Check(LayoutCheckArgs args)
    {
      base.Check(args);

      foreach (var mce in MetaElements)
        mce.Check(args);
    }

    public override void Setup(LayoutSetupArgs args)
    {
      // Base setup runs before the meta elements, so its work is done when they set up.
      base.Setup(args);

      foreach (var mce in MetaElements)
        mce.Setup(args);
    }
  }
}
