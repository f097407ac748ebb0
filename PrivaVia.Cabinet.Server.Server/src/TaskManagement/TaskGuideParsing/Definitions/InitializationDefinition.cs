/*
 * Holds an optional initialization script and checks it, passing the caller's location text
 * prefixed by "Initialization in ". With no script, Check does nothing.
 */
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class InitializationDefinition
    {
        [XmlElement("TaskGuideScript")]
        public TaskGuideScriptDefinition TaskGuideScript { get; set; }

        public void Check(CheckArgs args, string hereItIs)
        {
            TaskGuideScript?.Check(args, "Initialization in " + hereItIs);
        }
    }
}
