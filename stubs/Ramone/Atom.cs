// A small replacement for Ramone, written from the project's calls: Atom links as they appear in
// XML resources, and the marker for resources that carry them.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ramone
{
    /// <summary>Marks a resource type that is read through the codecs and carries links.</summary>
    public interface IContextContainer
    {
    }
}

namespace Ramone.MediaTypes.Atom
{
    /// <summary>An atom:link element: href, rel, type and title attributes.</summary>
    [XmlRoot("link", Namespace = "http://www.w3.org/2005/Atom")]
    public class AtomLink
    {
        [XmlAttribute("href")]
        public string HRef { get; set; }

        [XmlAttribute("rel")]
        public string RelationType { get; set; }

        [XmlAttribute("type")]
        public string MediaType { get; set; }

        [XmlAttribute("title")]
        public string Title { get; set; }
    }

    public class AtomLinkList : List<AtomLink>
    {
    }
}
