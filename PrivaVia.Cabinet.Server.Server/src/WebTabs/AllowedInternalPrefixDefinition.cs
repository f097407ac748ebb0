/*
 * Holds one allowed internal URL prefix read from an XML attribute and copies it into an
 * AllowedInternalPrefixDTO.
 */
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.WebTabs;

namespace PrivaVia.Cabinet.Server.Server.WebTabs
{
    public class AllowedInternalPrefixDefinition
    {
        [XmlAttribute("Prefix")]
        public string Prefix { get; set; }

        public AllowedInternalPrefixDTO ToDTO()
        {
            return new AllowedInternalPrefixDTO()
            {
                Prefix = Prefix,
            };
        }
    }
}
