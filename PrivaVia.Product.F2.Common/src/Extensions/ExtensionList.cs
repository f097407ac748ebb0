/*
 * A list entry of an extension record, identified only by its Name.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PrivaVia.Product.F2.Common.Extensions;

public class ExtensionList
{
    [XmlAttribute]
    public string Name { get; set; }

    public ExtensionList()
    {
    }
}
