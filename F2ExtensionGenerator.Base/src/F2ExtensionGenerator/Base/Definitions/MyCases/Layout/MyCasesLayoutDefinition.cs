/*
 * Root of a MyCases layout read from XML, holding the page list. It runs three passes over the
 * pages: it emits C# source that builds a MyCasesLayout, it validates each page and its cross-page
 * BackTo link, and it sets up each page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using PrivaVia.ErrorHandling;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public class MyCasesLayoutDefinition : MyCasesLayoutBaseDefinition
  {
    [XmlArrayItem("Page")]
    public List<MyCasesPageDefinition> Pages { get; set; }

    /// <summary>
    /// Each page's code sits at indent + 2 and is followed by a comma, so the emitted list keeps a
    /// trailing comma, which C# collection initializers accept.
    /// </summary>
    public override string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("new MyCasesLayout()\n");
      sb.Append(args.BuildIndent(indent)).Append("{\n");

      sb.Append(args.BuildIndent(indent)).Append("  Pages = new List<MyCasesPage>\n");
      sb.Append(args.BuildIndent(indent)).Append("  {\n");
      foreach (var page in Pages)
        sb.Append(args.BuildIndent(indent+2)).Append(page.BuildLayoutConstructor(indent + 2, args)).Append(",\n");
      sb.Append(args.BuildIndent(indent)).Append("  }\n");

      sb.Append(args.BuildIndent(indent)).Append("}");
      return sb.ToString();
    }

    public override void Check(LayoutCheckArgs args)
    {
      foreach (var page in Pages)
      {
        page.Check(args);
        // Each page is checked first, and then its BackTo must equal some page's Name. A null
        // BackTo means there is no back link, so it is skipped.
        if (page.BackTo != null && !Pages.Any(p => page.BackTo == p.Name))
          args.Errors.Add(new ValidationException($"Page with name '{page.Name}' has a BackTo attribute, with value '{page.BackTo}', that does not referer to a page."));
      }
    }

    public override void Setup(LayoutSetupArgs args)
    {
      foreach (var page in Pages)
        page.Setup(args);
    }
  }
}
