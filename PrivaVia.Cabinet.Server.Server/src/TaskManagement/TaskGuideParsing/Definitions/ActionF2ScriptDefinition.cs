/*
 * Holds an F2Script element of an action: its imported cases, its source and whether party details
 * are included. Check validates each import and then records the script in args.F2Scripts together
 * with the record scope, dossier flag and location text.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;

public class ActionF2ScriptDefinition
{
    [XmlAttribute("IncludePartyDetails")]
    public bool IncludePartyDetails { get; set; }

    [XmlArray("Imports")]
    [XmlArrayItem("Case")]
    public List<F2ScriptCaseImportDefinition> Imports { get; set; }

    [XmlElement("Source")]
    public F2ScriptSourceDefinition Source { get; set; }

    /// <summary>
    /// Needs a Source element. With none, reading this throws, and Check reads it.
    /// </summary>
    [XmlIgnore]
    public string SourceCode => Source.Source;


    public void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
    {
        if(Imports != null)
		{
            foreach(var import in Imports)
				import.Check(args, taskTitle, "Script.Imports in " + hereItIs);
        }
        // The script is recorded even when there are no imports.
        args.F2Scripts.Add(new F2ScriptDefinition(SourceCode, args.RecordScope, isDossierContext, Imports, hereItIs));
    }

    /// <summary>
    /// Only the imports add fields here. The source code is not scanned for identifiers.
    /// </summary>
    public void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
    {
        if(Imports != null)
		{
            foreach(var import in Imports)
				import.GetUsedFieldsInExpressions(fields, env);
        }
	}
}
