using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  /// <summary>
  /// An element holding one content element, chosen by its XML element name.
  /// </summary>
  public abstract class MyCasesContentContainerBaseDefinition : MyCasesContentBaseDefinition
  {
    [XmlElement("Text", typeof(MyCasesTextDefinition))]
    [XmlElement("NewReply", typeof(MyCasesNewReplyDefinition))]
    [XmlElement("NewReplyInfo", typeof(MyCasesNewReplyInfoDefinition))]
    [XmlElement("Panel", typeof(MyCasesPanelDefinition))]
    [XmlElement("Table", typeof(MyCasesTableDefinition))]
    [XmlElement("Row", typeof(MyCasesRowDefinition))]
    public MyCasesLayoutBaseDefinition Content { get; set; }
  }
}
