using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface
{
	/// <summary>
	/// Element content kept as raw XML text: read as the element's inner XML and written back
	/// unescaped.
	/// </summary>
	public class RawXmlString : IXmlSerializable
	{
		public string Xml { get; set; }

		public XmlSchema GetSchema() => null;

		public void ReadXml(XmlReader reader)
		{
			Xml = reader.ReadInnerXml();
		}

		public void WriteXml(XmlWriter writer)
		{
			if (!string.IsNullOrEmpty(Xml))
				writer.WriteRaw(Xml);
		}
	}
}
