/*
 * An enumeration type whose items come from repeated Item elements, with a lookup by item Value
 * built on first use.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    public class EnumerationTypeDefinition : InfoTypeDefinition
    {
        public EnumerationTypeDefinition()
        {
            EnumerationItems = [];
        }

        [XmlElement("Item")]
        public List<EnumerationItemDefinition> EnumerationItems { get; set; }

        [XmlIgnore]
        private IReadOnlyDictionary<string, EnumerationItemDefinition> _enumItemValueLookup;
        /// <summary>
        /// Built once and then cached, so items added to EnumerationItems afterwards are not seen;
        /// duplicate Values make ToDictionary throw.
        /// </summary>
        public IReadOnlyDictionary<string, EnumerationItemDefinition> EnumItemValueLookup =>
            _enumItemValueLookup ??= EnumerationItems.ToDictionary(ei => ei.Value);
    }
}
