/*
 * Abstract base for named guide actions read from XML. Each subclass must implement CreateAction
 * to build the runtime BaseAction for a record type or the global scope. Field usage and
 * display-variable references default to nothing, so only subclasses whose actions use expressions
 * need to override them.
 */
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public abstract class TaskGuideBaseActionDefinition
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        public virtual void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
        {

        }

        public abstract BaseAction CreateAction(ITaskGuideEnvironment env, string recordType, bool globalAction);

        public virtual IEnumerable<System.Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            return Enumerable.Empty<System.Tuple<IEnumerable<RecordTypeDefinition>, string>>();
        }
    }
}
