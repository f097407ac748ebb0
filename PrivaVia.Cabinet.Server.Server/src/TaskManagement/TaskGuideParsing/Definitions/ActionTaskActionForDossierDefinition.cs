using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;

/// <summary>
/// XML definition of the dossier updates an action task makes, turned into a related item action
/// with target settings.
/// </summary>
public class ActionTaskActionForDossierDefinition
{
    /// <summary>
    /// List of keywords for the case. Keyname and Keyvalue combination must exist in case keyword list of configuration.
    /// </summary>
    [XmlElement("Keywords")]
    public KeywordsDefinition Keywords { get; set; }

    /// <summary>
    /// Deadline at which point the task will emerge for the user.
    /// The Date must be assigned a valid expression.
    /// </summary>
    [XmlElement("Deadline")]
    public DeadlineDefinition Deadline { get; set; }

    /// <summary>
    /// Status definition for the task.
    /// </summary>
    [XmlElement("Status")]
    public StatusDefinition Status { get; set; }

    /// <summary>
    /// Defines the navigation for the task.
    /// </summary>
    [XmlElement("Navigation")]
    public NavigationDefinition Navigation { get; set; }

    /// <summary>
    /// Define the responsible user for the task.
    /// </summary>
    [XmlElement("Responsible")]
    public PartyDefinition Responsible { get; set; }

    /// <summary>
    /// Defines an access definition for a task.
    /// </summary>
    [XmlElement("Access")]
    public AccessDefinition Access { get; set; }

    /// <summary>
    /// Defines the journalized state of the dossier.
    /// </summary>
    [XmlElement("Journalized")]
    public JournalizedDefinition Journalized { get; set; }

    [XmlElement("SecurityGroups")]
    public SecurityGroupsDefinition SecurityGroups { get; set; }

    /// <summary>
    /// List of extension data assigned to a case. Key must exist in configuraiton.
    /// </summary>
    [XmlElement("ExtensionDataList")]
    public ExtensionDataListDefinition ExtensionDataList { get; set; }

    /// <summary>
    /// List of parties assigned to a dossier.
    /// </summary>
    [XmlElement("CaseParties")]
    public CasePartiesActionDefinition CaseParties { get; set; }

    /// <summary>
    /// The case the Task will create.
    /// </summary>
    [XmlElement("CreatedCase")]
    public CaseDefinition CreatedCase { get; set; }

    [XmlElement("Send")]
    public SendDossierDefinition SendDossier { get; set; }

    [XmlElement("SendVia")]
    public SendViaRelatedItemActionDefintion SendVia { get; set; }

    /// <summary>
    /// The target comes from the arguments. When both itemKey and findDossierWhere are null the
    /// filter defaults to "true". The definition objects are shared with this instance.
    /// </summary>
    public RelatedItemActionDefinition Create(string itemKey, string findDossierWhere, bool lockOnFoundDossier, bool lockOnFoundDossierSpecified)
    {
        return new RelatedItemActionDefinition()
        {
            ItemKey = itemKey,
            FindDossierWhere = itemKey is null && findDossierWhere is null ? "true" : findDossierWhere,
            LockOnFoundDossier = lockOnFoundDossier,
            LockOnFoundDossierSpecified = lockOnFoundDossierSpecified,
            Keywords = this.Keywords,
            Deadline = this.Deadline,
            Status = this.Status,
            Navigation = this.Navigation,
            Responsible = this.Responsible,
            Access = this.Access,
            Journalized = this.Journalized,
            SecurityGroups = this.SecurityGroups,
            ExtensionDataList = this.ExtensionDataList,
            CaseParties = this.CaseParties,
            CreatedCase = this.CreatedCase,
            SendDossier = this.SendDossier,
            SendVia = this.SendVia,
        };
    }

    /// <summary>
    /// Only the created case adds field references here; the other parts are handled through the
    /// created action.
    /// </summary>
    public void GetReferencedFields(HashSet<IdentifierReference> fields)
    {
        if (CreatedCase != null) CreatedCase.GetReferencedFields(fields);
    }
}
