/*
 * Serializes a layout object to XML and pairs the text with an MD5-based hash of it, returning
 * null for a null layout.
 */
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.Utility;
using PrivaVia.Utility;
using System.IO;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Helpers;

public static class LayoutHelper
{
	public static XmlDBDetails GetLayoutDetails<T>(T layout)
	{
		if (layout == null)
		{
			return null;
		}
		var serializer = XmlSerializerUtility.GetOrInstantiateXmlSerializer<T>();
		using (StringWriter textWriter = new StringWriter())
		{
			serializer.Serialize(textWriter, layout);
			var content = textWriter.ToString();
			// The content and the hash come from the same string, so identical XML gives identical
			// hashes.
			return new XmlDBDetails { Content = content, Md5 = MD5Base64.CalculateMD5String(content) };
		}
	}
}
