using System.Xml.Serialization;
using F2ExtensionGenerator.Base.Definitions.MyCases.Layout;

namespace F2ExtensionGenerator.Base.Definitions.MyCases
{
  /// <summary>
  /// The two pages of MyCases: the list of the user's cases and the details of one case.
  /// </summary>
  public class MyCasesPagesDefinition
  {
    [XmlElement("Main")]
    public MainPageDefinition Main { get; set; }

    [XmlElement("Details")]
    public DetailsPageDefinition Details { get; set; }

    public class MainPageDefinition
    {
      [XmlElement("Title")]
      public string Title { get; set; }

      [XmlElement("Description")]
      public string Description { get; set; }

      [XmlAttribute("PageDataQuery")]
      public string PageDataQueryName { get; set; }

      [XmlElement("Cases")]
      public MyCasesQueryElementDefinition Cases { get; set; }
    }

    public class DetailsPageDefinition
    {
      [XmlElement("Title")]
      public string Title { get; set; }

      [XmlElement("Description")]
      public string Description { get; set; }

      [XmlAttribute("PageDataQuery")]
      public string PageDataQueryName { get; set; }

      [XmlAttribute("BackButtonText")]
      public string BackButtonText { get; set; }

      [XmlElement("CaseDetails")]
      public MyCasesQueryElementDefinition CaseDetails { get; set; }

      [XmlElement("Matters")]
      public MyCasesQueryElementDefinition Matters { get; set; }

      /// <summary>
      /// Present (even empty) when the details page shows no waiting replies.
      /// </summary>
      [XmlElement("ExcludeWaitingReplies")]
      public string ExcludeWaitingReplies { get; set; }
    }
  }
}
