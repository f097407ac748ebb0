/*
 * Base for every item in a task guide: identity, titles, header layout, ignore flags, groups,
 * links, external message and visibility. The XmlInclude list names the subtypes XmlSerializer may
 * meet wherever this abstract type is declared.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    [XmlInclude(typeof(ProcessDTO))]
    [XmlInclude(typeof(TaskDTO))]
    [XmlInclude(typeof(GroupTaskDTO))]
    [XmlInclude(typeof(PartyBaseTaskDTO))]
    [XmlInclude(typeof(CasePartyTaskDTO))]
    [XmlInclude(typeof(CaseInfoTaskDTO))]
    [XmlInclude(typeof(MatterTaskDTO))]
    [XmlInclude(typeof(WebPushTaskDTO))]
    [XmlInclude(typeof(SelfServiceTaskDTO))]
    [XmlInclude(typeof(ExternalTaskDTO))]
	[XmlInclude(typeof(ActionTaskDTO))]
    public abstract class TaskGuideItemDTO
    {
        public long Id { get; set; }
        public string ItemKey { get; set; }
        public string Title { get; set; }
        public bool HasTitle => !string.IsNullOrWhiteSpace(Title);
        public string TaskTitle { get; set; }

        public XamlDetails XamlHeaderDetails { get; set; }
        public string HeaderLayoutXml { get; set; }

        public bool Ignored { get; set; }
        public bool DerivedIgnored { get; set; }

        public string[] Groups { get; set; }
        /// <summary>
        /// Passes Groups with the string ", " to SmartJoin, or yields an empty string when Groups
        /// is null; HasGroups is false for null or zero-length arrays.
        /// </summary>
        public string GroupsMergeText => Groups != null ? StringUtility.Utility.SmartJoin("", "", ", ", Groups) : "";
        public bool HasGroups => Groups != null && Groups.Length != 0;

        public LinkDTO[] Links { get; set; }

        public string ExternalMessage { get; set; }

        public string Visible { get; set; }
        public ForceVisibility ForceVisibility { get; set; }
    }
}
