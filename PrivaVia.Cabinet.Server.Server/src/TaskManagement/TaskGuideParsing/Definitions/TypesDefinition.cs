/*
 * Holds the Record elements of a guide. Each record is identified by the record type name in
 * Extends. Records can be searched for referenced global identifiers, and their layout actions can
 * be collected, each tagged with its record type. CreateOrFindRecord returns the record for a type
 * and adds one if needed.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class TypesDefinition
    {
        [XmlElement("Record", Type = typeof(RecordDefinition))]
        public List<RecordDefinition> Records { get; set; }

        public void GetReferencedGlobalIdentifiers(HashSet<IdentifierReference> fieldNames, ITaskGuideEnvironment env)
        {
            Records?.ForEach(r => r.GetReferencedGlobalIdentifiers(fieldNames, env));
        }
        /// <summary>
        /// Mutates each action by setting LayoutActionRecordType to its record's Extends value
        /// before the actions are concatenated. Records without actions contribute nothing.
        /// </summary>
        public IEnumerable<ILayoutAction> GetActions()
        {
            IEnumerable<ILayoutAction> result = Enumerable.Empty<ILayoutAction>();
            Records?.DoForEach(r => {
                r.Actions?.DoForEach(a => a.LayoutActionRecordType = r.Extends);
                result = result.ConcatDefaultEmpty(r?.Actions);
            });

            return result;
        }

        /// <summary>
        /// Creates the list if it is null and returns the first record whose Extends matches. For
        /// "Order" with no match, a new record with Extends "Order" is appended and returned.
        /// </summary>
        public RecordDefinition CreateOrFindRecord(string recordTypeName)
        {
            if (Records== null)
                Records = new List<RecordDefinition>();

            RecordDefinition rec = Records.FirstOrDefault(r => r.Extends == recordTypeName);
            if (rec == null)
            {
                rec = new RecordDefinition() { Extends = recordTypeName };
                Records.Add(rec);
            }

            return rec;
        }
    }
}
