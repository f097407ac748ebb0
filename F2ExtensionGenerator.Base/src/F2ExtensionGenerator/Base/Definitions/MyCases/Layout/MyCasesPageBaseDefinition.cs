/*
 * Resolves a page's query by name in Setup and checks it in Check. Setup must run first, or every
 * named query is reported as unknown.
 */
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.ErrorHandling;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  /// <summary>
  /// A MyCases page: its name, texts and the query that loads the page's data.
  /// </summary>
  public abstract class MyCasesPageBaseDefinition
  {
    [XmlAttribute("Name")]
    public string Name { get; set; }

    [XmlElement("Title")]
    public string Title { get; set; }

    [XmlElement("Description")]
    public string Description { get; set; }

    [XmlAttribute("PageDataQuery")]
    public string PageDataQueryName { get; set; }

    [XmlIgnore]
    public CustomQueryDefinition PageDataQuery { get; set; }

    public virtual void Check(LayoutCheckArgs args)
    {
      // Only a name that Setup could not match is an error; a page without a query name passes.
      if (PageDataQueryName != null && PageDataQuery == null)
        args.Errors.Add(new ValidationException($"Unknown query reference '{PageDataQueryName}' in page '{Name}'."));
      PageDataQuery?.Check(args);
    }

    public virtual void Setup(LayoutSetupArgs args)
    {
      // The first query with that exact name wins, so with duplicate names the earliest one is
      // used.
      if (PageDataQueryName != null)
        PageDataQuery = args.Extension.Queries.FirstOrDefault(q => q.Name == PageDataQueryName);
      PageDataQuery?.Setup(args);
    }
  }
}
