/*
 * Holds one enumeration item read from XML attributes: a Title that is shown and searched for
 * autocompletion, and a Value that gives its identity in collection views.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    using PrivaVia.Modelling;
    using System.Xml.Serialization;

    public class EnumerationItemDefinition : ICollectionViewItemIdentifier, IAutocompleterModel
    {
        [XmlAttribute("Title")]
        public string Title { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }

        public int GetIdentifier()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Both Value and Title must match, so two items sharing a Value share an identifier yet
        /// can still be unequal.
        /// </summary>
        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            if (obj is EnumerationItemDefinition other)
                return Equals(Value, other.Value) && Equals(Title, other.Title);

            return false;
        }

        public void CleanInstance()
        {
        }

        public string SearchText => Title;
    }
}
