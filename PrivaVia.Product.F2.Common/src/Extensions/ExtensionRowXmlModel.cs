/*
 * XML form of one extension row: the base record's fields and lists plus a Guid Id, written under
 * a Record root in its own namespace. Serialize and Deserialize both go through
 * XmlSerializerSingleton for this type.
 */
using PrivaVia.Utility;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.Extensions
{
    [XmlRoot("Record", Namespace = "http://privavia.com/f2/extension-record/schema")]
    public class ExtensionRowXmlModel : ExtensionRecordXmlModel
    {
        public System.Guid Id { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild instances.
        /// </summary>
        public ExtensionRowXmlModel()
        { }
        public ExtensionRowXmlModel(List<ExtensionField> fields, List<ExtensionList> lists, System.Guid id) : base(fields, lists)
        {
            Id = id;
        }

        public static ExtensionRowXmlModel Deserialize(TextReader r)
        {
            return XmlSerializerSingleton<ExtensionRowXmlModel>.Deserialize(r);
        }

        public static void Serialize(TextWriter w, ExtensionRowXmlModel record)
        {
            XmlSerializerSingleton<ExtensionRowXmlModel>.Serialize(w, record);
        }
    }
}
