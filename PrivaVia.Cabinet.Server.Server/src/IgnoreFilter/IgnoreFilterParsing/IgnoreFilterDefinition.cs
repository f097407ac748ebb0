/*
 * XML shape of an ignore filter file as read by XmlSerializer: an IgnoreFilter root with a Key
 * attribute and four wrapped lists, each entry carrying its value in a single attribute.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.IgnoreFilter.IgnoreFilterParsing
{
    public class AttachedItemDefinition
    {
        [XmlAttribute("Item")]
        public string Item { get; set; }
    }
    public class DossierTitleDefinition
    {
        [XmlAttribute("Title")]
        public string Title { get; set; }
    }

    public class FileExtensionDefinition
    {
        [XmlAttribute("Extension")]
        public string Extension { get; set; }
    }

    public class FileNameDefinition
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
    }

    [XmlRoot("IgnoreFilter", Namespace = "http://privavia.com/ignorefilter/filter/schema/2015/03/31")]
    public class IgnoreFilterDefinition
    {
        /// <summary>
        /// IgnoreFilterParser caches filters by this Key, and the public disclosure filter is
        /// fetched under PublicDisclosure.
        /// </summary>
        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlArray("DossierTitles")]
        [XmlArrayItem("DossierTitle")]
        public List<DossierTitleDefinition> DossierTitles { get; set; } 

        [XmlArray("FileNames")]
        [XmlArrayItem("FileName")]
        public List<FileNameDefinition> FileNames { get; set; }

        [XmlArray("FileExtensions")]
        [XmlArrayItem("FileExtension")]
        public List<FileExtensionDefinition> FileExtensions { get; set; }

        /// <summary>
        /// After lower-casing, IgnoreFilterContainers acts on the values approvalprocessdocument,
        /// requisitions and endorsements.
        /// </summary>
        [XmlArray("AttachedItems")]
        [XmlArrayItem("AttachedItem")]
        public List<AttachedItemDefinition> AttachedItems { get; set; }
    }
}
