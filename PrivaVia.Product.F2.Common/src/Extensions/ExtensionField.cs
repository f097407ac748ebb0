/*
 * A named value inside an extension record. The XmlInclude lets the XML serializer write a
 * SetValue held in the untyped Value.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PrivaVia.Product.F2.Common.Extensions;

[XmlInclude(typeof(PrivaVia.F2.UIRules.Utility.Values.SetValue))] 
public class ExtensionField
{
    [XmlAttribute]
    public string Name { get; set; }

    [XmlElement(IsNullable = true)]
    public object Value { get; set; }

    public ExtensionField()
    {
    }

    /// <summary>
    /// Copies the Value reference, so a mutable value object stays shared with the source.
    /// </summary>
    public ExtensionField(ExtensionField src)
    {
        Name = src.Name;
        Value = src.Value;
    }
}
