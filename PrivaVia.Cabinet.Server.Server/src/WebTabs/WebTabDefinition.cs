/*
 * Describes a web tab read from XML attributes and a nested AllowedInternalPrefixes array, and
 * maps it to a WebTabDTO. ToDTO copies the scalar attributes and converts each nested prefix
 * definition through its own ToDTO, so the resulting DTO list has the same length and order as the
 * definition list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.WebTabs;

namespace PrivaVia.Cabinet.Server.Server.WebTabs
{
    public class WebTabDefinition
    {
        [XmlAttribute("Title")]
        public string Title { get; set; }

        [XmlAttribute("UrlMask")]
        public string UrlMask { get; set; }

        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlAttribute("OpenExternally")]
        public bool OpenExternally { get; set; }

        [XmlAttribute("IsVisible")]
        public string IsVisible { get; set; }

        [XmlArray("AllowedInternalPrefixes")]
        [XmlArrayItem("AllowedInternalPrefix")]
        public List<AllowedInternalPrefixDefinition> AllowedInternalPrefixes { get; set; } = new List<AllowedInternalPrefixDefinition>();

        public WebTabDTO ToDTO()
        {
            return new WebTabDTO()
            {
                Title = Title,
                UrlMask = UrlMask,
                Id = Id,
                OpenExternally = OpenExternally,
                AllowedInternalPrefixes = AllowedInternalPrefixes.Select(a => a.ToDTO()).ToList(),
            };
        }

    }
}
