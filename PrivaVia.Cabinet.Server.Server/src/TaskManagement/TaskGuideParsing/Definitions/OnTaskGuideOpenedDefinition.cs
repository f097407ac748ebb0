/*
 * Binds the element's optional TaskGuideScript. Check labels it 'OnTaskGuideOpened in ' followed
 * by hereItIs, and does nothing when there is no script.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class OnTaskGuideOpenedDefinition
    {
        [XmlElement("TaskGuideScript")]
        public TaskGuideScriptDefinition TaskGuideScript { get; set; }

        public void Check(CheckArgs args, string hereItIs)
        {
            TaskGuideScript?.Check(args, "OnTaskGuideOpened in " + hereItIs);
        }
    }
}
