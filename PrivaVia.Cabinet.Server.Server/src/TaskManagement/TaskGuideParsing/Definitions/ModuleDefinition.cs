/*
 * Maps the root Module element in its XML namespace to a list of used module names and a list of
 * named inline validators. Initialize is meant to be called after deserializing, to set ModuleKey
 * and copy it into each validator's ParentFileName.
 */
using PrivaVia.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    [XmlRoot("Module", Namespace = "http://privavia.com/taskguide/guide/schema/2011/07/01")]
    public class ModuleDefinition
    {
        private List<InlineValidatorDefinition> namedValidators;

        [XmlIgnore]
        public bool Valid = true;

        [XmlIgnore]
        public string ModuleKey { get; set; }


        [XmlArray("Usings")]
        [XmlArrayItem("Module", typeof (string))]
        public List<string> Usings { get; set; }

        [XmlArray("Validators")]
        [XmlArrayItem("InlineValidator", Type = typeof(InlineValidatorDefinition))]
        public List<InlineValidatorDefinition> NamedValidators
        {
            // Creates an empty list on first read, so Initialize never sees null even when the
            // Validators element is absent.
            get { return namedValidators ?? (namedValidators = new List<InlineValidatorDefinition>()); }
            set { namedValidators = value; }
        }

        public void Initialize(string moduleKey)
        {
            this.ModuleKey = moduleKey;
            NamedValidators.DoForEach(v => v.ParentFileName = moduleKey);
        }
    }
}
