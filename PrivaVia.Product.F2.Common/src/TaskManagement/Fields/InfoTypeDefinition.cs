/*
 * Base for named type definitions read from XML; subclasses add their content, and PostProcessType
 * records the file name after loading.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    using System.Xml.Serialization;

    public class InfoTypeDefinition
    {
        public InfoTypeDefinition()
        {
            // Starts empty rather than null, so a type without a Name attribute still has a usable
            // dictionary key.
            Name = "";
        }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlIgnore]
        public string FileName { get; set; }

        public virtual void PostProcessType(string fileName)
        {
            FileName = fileName;
        }
    }
}
