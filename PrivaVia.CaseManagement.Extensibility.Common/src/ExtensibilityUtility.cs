/*
 * Builds string keys for extension editors and tabs from node and process values, and round-trips
 * a string-to-object dictionary through XML via a serializable wrapper type.
 */
namespace PrivaVia.CaseManagement.Extensibility.Common
{
	using System.Collections.Generic;
	using System.IO;
	using System.Xml.Serialization;
	using PrivaVia.Utility;

	public static class ExtensibilityUtility
	{
		public static string GetDocumentEditorKey ( int nodeType, long? nodeId, string processName )
		{
			// A null nodeId leaves an empty segment: type 3, null id and process "P" give
			// "Extensions-3--P".
			return $"Extensions-{nodeType}-{nodeId}-{processName}";
		}

		public static string GetTabKey ( string processName )
		{
			return $"Extension_{processName}";
		}

		public static string SerializeStandardKeyValueXml ( Dictionary<string, object> values )
		{
			var vs = new XmlSerializableDictionaryWrapper<object> ( values );
			var ser = new XmlSerializer ( typeof ( XmlSerializableDictionaryWrapper<object> ) );
			using ( var sw = new StringWriter () )
			{
				ser.Serialize ( sw, vs );
				return sw.ToString ();
			}
		}

		public static void DeserializeStandardKeyValueXml(string xml, Dictionary<string, object> values )
		{
			// Clearing happens before parsing, so malformed XML leaves the caller's dictionary
			// empty.
			values.Clear ();

			var ser = new XmlSerializer ( typeof ( XmlSerializableDictionaryWrapper<object> ) );
			using ( var sr = new StringReader ( xml ) )
			{
				var result = (XmlSerializableDictionaryWrapper<object>)ser.Deserialize ( sr );
				// Fills the caller's dictionary with the parsed entries.
				result.SaveDictionary ( values );
			}
		}
	}
}
