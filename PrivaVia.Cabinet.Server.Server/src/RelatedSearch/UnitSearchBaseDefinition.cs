/*
 * Serves as an abstract base for unit-based search conditions, holding three XML-serialized
 * criteria: my unit, registry parties and selected parties. It adds each registry party's
 * DocSearchId to a set that the caller supplies.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public abstract class UnitSearchBaseDefinition : SearchCondition
    {
        [XmlElement("MyUnit")]
        public MyUnitSearchDefinition MyUnit { get; set; }

        [XmlArray("RegistryParties")]
        [XmlArrayItem("Party")]
        public List<PartySearchConditionDefinition> RegistryParties { get; set; }

        [XmlElement("SelectedParties")]
        public SelectedPartiesSearchDefinition SelectedParties { get; set; }
        
        public override void GetAllRegistryPartiesDocSearchIds(HashSet<int> docids)
        {
            // The loop relies on RegistryParties being non-null. The constructor starts it as an
            // empty list.
            foreach (var c in RegistryParties)
            {
                // The HashSet ignores ids that are already present.
                docids.Add(c.DocSearchId);
            }
        }

        public UnitSearchBaseDefinition()
        {
            RegistryParties = new List<PartySearchConditionDefinition>();
        }

    }
}
