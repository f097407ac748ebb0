/*
 * Reads an element's text content as a value of type T.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class InnerTextValueDefinition<T>
    {
        [XmlText]
        public T Value { get; set; }
    }
}
