using System.Collections.Generic;
using System.Linq;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System.Xml.Serialization;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// The definition of all scripts
    /// </summary>
    [XmlRoot("TaskScripts", Namespace = "http://privavia.com/taskguide/scripts/schema/2015/07/01")]
    public class TaskScriptsDefinition
    {
        /// <summary>
        /// The list of scripts
        /// </summary>
        [XmlArray("Scripts"), XmlArrayItem("Script")]
        public List<ScriptDefinition> Scripts { get; set; }

        /// <summary>
        /// Set after loading so errors can name the source file; not part of the XML.
        /// </summary>
        [XmlIgnore]
        public string FileName { get; set; }

        /// <summary>
        /// A file without a Scripts element yields no references rather than throwing.
        /// </summary>
        public IEnumerable<IdentifierReference> GetReferencedFields()
        {
            return Scripts.DefaultEmpty().SelectMany(s => s.GetReferencedFields());
        }

        /// <summary>
        /// The script with the given name, or null when there is none.
        /// </summary>
        public ScriptDefinition FindScript(string name)
        {
            return Scripts.DefaultEmpty().FirstOrDefault(s => s.Name == name);
        }
    }
}
