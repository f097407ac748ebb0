/*
 * Holds the six string attributes of one XML element so that XmlSerializer can read or write them.
 * Each property is a bare get/set over its private field, with no parsing, checks or defaults.
 * AnonymousType = true gives the class no named schema type, so it is described inline inside
 * whatever type contains it.
 */
namespace Wopi.Application.Repositories
{
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class WopiDiscoveryProofkey
    {

        /// <summary>
        /// An attribute missing from the XML leaves its field null, because the serializer only
        /// assigns properties for attributes it finds.
        /// </summary>
        private string oldvalueField;

        private string oldmodulusField;

        private string oldexponentField;

        private string valueField;

        private string modulusField;

        private string exponentField;

        /// <summary>
        /// With no name given, the attribute name is the property name exactly, matched
        /// case-sensitively, so renaming a property changes the XML it binds to.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string oldvalue
        {
            get
            {
                return this.oldvalueField;
            }
            set
            {
                this.oldvalueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string oldmodulus
        {
            get
            {
                return this.oldmodulusField;
            }
            set
            {
                this.oldmodulusField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string oldexponent
        {
            get
            {
                return this.oldexponentField;
            }
            set
            {
                this.oldexponentField = value;
            }
        }

        /// <summary>
        /// Inside this setter, the name value means the incoming parameter, not this property.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string modulus
        {
            get
            {
                return this.modulusField;
            }
            set
            {
                this.modulusField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string exponent
        {
            get
            {
                return this.exponentField;
            }
            set
            {
                this.exponentField = value;
            }
        }
    }
}
