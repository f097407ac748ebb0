/*
 * XML form of an extension record, serialized as a Record root in the extension-record namespace
 * with Fields/Field and Lists/List elements. ExtensionRecord writes and reads it as the text of
 * its Model element.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using PrivaVia.Utility;
using Newtonsoft.Json;

namespace PrivaVia.Product.F2.Common.Extensions;

[XmlRootAttribute(ElementName="Record", Namespace = ExtensionConstants.ExtensionRecordXmlNamespace)]
public class ExtensionRecordXmlModel
{
    [XmlArray("Fields")]
    [XmlArrayItem("Field")]
    public List<ExtensionField> Fields { get; set; }

    [XmlArray("Lists")]
    [XmlArrayItem("List")]
    public List<ExtensionList> Lists { get; set; }

    public ExtensionRecordXmlModel()
    {}

    public ExtensionRecordXmlModel(List<ExtensionField> fields, List<ExtensionList> lists)
    {
        Fields = fields;
        Lists = lists;
    }

    /// <summary>
    /// Both helpers go through the shared XmlSerializerSingleton for this type rather than building
    /// a serializer on each call.
    /// </summary>
    public static ExtensionRecordXmlModel Deserialize(TextReader r)
    {
        return XmlSerializerSingleton<ExtensionRecordXmlModel>.Deserialize(r);
    }

    public static void Serialize(TextWriter w, ExtensionRecordXmlModel record)
    {
        XmlSerializerSingleton<ExtensionRecordXmlModel>.Serialize(w, record);
    }
}
