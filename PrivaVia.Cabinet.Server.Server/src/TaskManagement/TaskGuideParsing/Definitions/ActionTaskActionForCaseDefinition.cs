using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;

/// <summary>
/// XML definition of the case updates an action task makes.
/// </summary>
public class ActionTaskActionForCaseDefinition
{
    /// <summary>
    /// Populates the ProgressCode property of the Case
    /// </summary>
    [XmlElement("ProgressCode")]
    public ProgressCodeDefinition ProgressCode { get; set; }

    /// <summary>
    /// Populates the Status property of the Case
    /// </summary>
    [XmlElement("Status")]
    public StatusDefinition Status { get; set; }

    /// <summary>
    /// Populates the Deadline property of the Case
    /// </summary>
    [XmlElement("Deadline")]
    public DeadlineDefinition Deadline { get; set; }

    /// <summary>
    /// List of keywords for the case. Keyname and Keyvalue combination must exist in case keyword list of configuration, and Keyname must be present in the Case case keywords of task guide.
    /// </summary>
    [XmlElement("Keywords")]
    public KeywordsDefinition Keywords { get; set; }

    /// <summary>
    /// Populates the Responsible property of the Case
    /// </summary>
    [XmlElement("Responsible")]
    public PartyDefinition Responsible { get; set; }

    [XmlElement("Script")]
    public ActionScriptDefinition Script { get; set; }

    [XmlElement("F2Script")]
    public ActionF2ScriptDefinition F2Script { get; set; }

    [XmlElement("TaskGuideScript")]
    public TaskGuideScriptScriptDefinition TaskGuideScript { get; set; }

    /// <summary>
    /// Copies the case parts into a case action definition; the objects are shared, not copied.
    /// </summary>
    public CaseActionDefinition Create()
    {
        return new CaseActionDefinition()
        {
            Keywords = this.Keywords,
            Deadline = this.Deadline,
            Status = this.Status,
            Responsible = this.Responsible,
            ProgressCode = this.ProgressCode,
            Script = this.Script,
            F2Script = this.F2Script,
            TaskGuideScript = this.TaskGuideScript
        };
    }
}
