/*
 * Pairs exported XML text with a file name; holds no logic.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class RequisitionXmlExport
    {
        public string XmlString { get; set; }
        public string FileName { get; set; }
    }
}
