/*
 * Maps the Features element of a task guide's XML to objects for XmlSerializer. Each optional
 * feature is its own child element, so a missing element leaves its property null; the small
 * wrapper classes hold a value taken from an element's text or, for LayoutVersion, from its Name
 * attribute.
 */
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions.Features
{
    public class FeaturesDefinition
    {
        [XmlElement("LayoutVersion")]
        public LayoutVersionDefinition LayoutVersion { get; set; }

        [XmlElement("Localize")]
        public LocalizeDefinition Localize { get; set; }

        [XmlElement("HideTaskCompletion")]
        public HideTaskCompletionDefinition HideTaskCompletion { get; set; }

        [XmlElement("HideProgressBar")]
        public HideProgressBarDefinition HideProgressBar { get; set; }

        [XmlElement("TabHeaderText")]
        public TabHeaderTextDefinition TabHeaderText { get; set; }

        /// <summary>
        /// Nullable enums stay null when the element is absent; present text must match an enum
        /// member name or deserialization fails.
        /// </summary>
        [XmlElement("Theme")]
        public TaskGuideThemeEnum? Theme { get; set; }

        [XmlElement("TransactionalTaskExecution")]
        public TransactionalTaskExecutionDefinition TransactionalTaskExecution { get; set; }

        [XmlElement("TextRenderingEngine")]
        public TextRenderingEngine? TextRenderingEngine { get; set; }

        [XmlElement("AutoNavigate")]
        public AutoNavigateEnum? AutoNavigate { get; set; }
    }
    
    public class HideProgressBarDefinition : InnerTextValueDefinition<bool>
    {
    }

    public class HideTaskCompletionDefinition : InnerTextValueDefinition<bool>
    {
    }

    public class LayoutVersionDefinition
    {
        [XmlAttribute("Name")]
        public LayoutVersionEnum Name { get; set; }
    }

    public class LocalizeDefinition
    {
        /// <summary>
        /// The element's text is read as an XML boolean, so only true, false, 1 or 0 are accepted.
        /// </summary>
        [XmlText]
        public bool Localize { get; set; }
    }

    public class TabHeaderTextDefinition : InnerTextValueDefinition<string>
    {
    }

    public class TransactionalTaskExecutionDefinition : InnerTextValueDefinition<bool>
    {
    }
}
