/*
 * The root object that XmlSerializer fills from a MyCases file; its elements must be in the
 * namespace given below.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions.MyCases
{
  /// <summary>
  /// The root of a .mycases.config file.
  /// </summary>
  [XmlRoot("MyCases", Namespace = "http://privavia.com/f2extension-generator/schema/")]
  public class MyCasesDefinition
  {
    [XmlElement("Title")]
    public string Title { get; set; }

    [XmlElement("Pages")]
    public MyCasesPagesDefinition Pages { get; set; }

    /// <summary>
    /// Validator and InlineValidator elements go into one list, each as its own type. This list
    /// stays null when the element is absent, unlike Languages, which starts empty.
    /// </summary>
    [XmlArray("Validators")]
    [XmlArrayItem("Validator", typeof(ExternalValidatorDefinition))]
    [XmlArrayItem("InlineValidator", typeof(InlineValidatorDefinition))]
    public List<ValidatorDefinition> Validators { get; set; }

    [XmlElement("Login")]
    public LoginDefinition Login { get; set; }

    [XmlArray("Languages")]
    [XmlArrayItem("Language")]
    public List<LanguageDefinition> Languages { get; set; } = new List<LanguageDefinition>();

    [XmlElement("CustomQueries")]
    public CustomQueriesDefinition CustomQueries { get; set; }
  }
}
