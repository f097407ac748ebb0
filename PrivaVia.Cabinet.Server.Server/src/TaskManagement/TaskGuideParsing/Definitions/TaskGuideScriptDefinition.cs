using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Defines a script that belongs to the documents defined in this file
    /// </summary>
    public class TaskGuideScriptDefinition
    {
        /// <summary>
        /// References the script by name
        /// </summary>
        [XmlText]
        public string Name { get; set; }

        /// <summary>
        /// Null and empty names are reported as empty elements. A missing script catalogue counts
        /// as "unknown script", not as an exception.
        /// </summary>
        public void Check(CheckArgs args, string hereItIs)
        {
            if (string.IsNullOrEmpty(Name))
                args.Errors.Add(new CheckError("Empty TaskGuideScript element in " + hereItIs));
            else if (!(args.Scripts?.Scripts?.Any(s => s.Name == Name) ?? false))
                args.Errors.Add(new CheckError("TaskGuideScript element refers to unknown script '" + Name + "' in " + hereItIs));
        }
    }
}
