using System.Collections.Generic;
using System.Xml;

namespace F2ExtensionGenerator.Base.Parser
{
  public interface IExtensionParser
  {
    /// <summary>
    /// Parses a file to the extension specification.
    /// </summary>
    /// <returns>The extension specification</returns>
    Specification.Extension Parse(string filename, XmlReaderSettings xmlReaderSettings);
    /// <summary>
    /// Returns the errors collected during parsing.
    /// </summary>
    List<string> GetErrors();
  }
}
