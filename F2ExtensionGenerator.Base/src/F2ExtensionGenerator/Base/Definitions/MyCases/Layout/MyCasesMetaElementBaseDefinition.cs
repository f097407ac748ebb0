/*
 * Shared XML attributes for page meta elements. Setup puts in a generic error message when
 * MessageOnError is null or empty.
 */
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public abstract class MyCasesMetaElementBaseDefinition : MyCasesContentBaseDefinition
  {
    [XmlAttribute("Name")]
    public string Name { get; set; }
    [XmlAttribute("MessageOnError")]
    public string MessageOnError { get; set; }

    public override void Setup(LayoutSetupArgs args)
    {
      if (string.IsNullOrEmpty(MessageOnError))
        MessageOnError = "Sorry - an error occurred";
    }
  }
}
