using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;

/// <summary>
/// XML definition of a script with optional imports, supplied as the element text.
/// </summary>
public class ActionScriptDefinition
{
    /// <summary>
    /// Optional attribute for whether the script should contain party details from the case.
    /// </summary>
    [XmlAttribute("IncludePartyDetails")]
    public bool IncludePartyDetails { get; set; }

    /// <summary>
    /// Optional attribute for imported cases
    /// </summary>
    [XmlArray("Import")]
    [XmlArrayItem("Case")]
    public List<ScriptImportDefinition> Imports { get; set; }

    /// <summary>
    /// The XML attribute name differs from the property name; changing either one changes the XML
    /// format.
    /// </summary>
    [XmlAttribute("IncludeInstallationReferences")]
    public bool IncludeIdentityReferences { get; set; }

    /// <summary>
    /// The source code for the script.
    /// </summary>
    [XmlText]
    public string Source { get; set; }


    /// <summary>
    /// Only the imports are checked; the source is not checked here.
    /// </summary>
    public void Check(CheckArgs args, string taskTitle, string hereItIs)
    {
        if (Imports != null)
        {
            foreach (var import in Imports)
                import.Check(args, taskTitle, "Script.Imports in " + hereItIs);
        }
    }

    public void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
    {
        if (Imports != null)
        {
            foreach (var import in Imports)
                import.GetUsedFieldsInExpressions(fields, env);
        }
	}
}
