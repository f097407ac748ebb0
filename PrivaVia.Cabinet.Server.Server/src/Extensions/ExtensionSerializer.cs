using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.Extensions;
using CuttingEdge.Conditions;
using PrivaVia.Utility;
using log4net;
using Newtonsoft.Json;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
	/// <summary>
	/// Records and rows are written as both XML and JSON but read back only from JSON.
	/// </summary>
	public static class ExtensionSerializer
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ExtensionSerializer));

		private static readonly string _errorExplanation;
		public static JsonSerializerSettings _jsonSettings;

		static ExtensionSerializer()
		{
			_errorExplanation = "From F2 version 11, all taskguide fields and lists are stored as JSON as well as XML but only read as JSON. " +
			                    "Therefore a conversion is necessary when upgrading. " +
			                    "\nThis should be handled automatically, but this error indicates that the DATA(xml) column of the extensionrow or extensionrecord" +
			                    " has not been converted to the JSONDATA(json) column. " +
			                    "\nMake sure that EsdhAdm job 'ConvertExtensionDataXmlToJson' has been run.";

			// DateParseHandling.None keeps date strings as text so the custom converter sees them
			// unchanged, without the time zone shifts that automatic date parsing can introduce.
			_jsonSettings = new JsonSerializerSettings
			{
				DateParseHandling = DateParseHandling.None,
				Converters = new List<JsonConverter> {new ExtensionFieldJsonConverter()}
			};
		}

		/// <summary>
		/// Given an extension record, serializes its content to XML and json, returning the serialized content as a string.
		/// </summary>
		/// <param name="record">the record to serialize</param>
		/// <returns></returns>
		public static ExtensionRecordContent Serialize(ExtensionRecord record)
		{
			return new ExtensionRecordContent(XmlSerialize(record), JsonSerialize(record));
		}

		/// <summary>
		/// Given the JSON string interpretation of an extension record's content, deserializes it to an extension record, returning it.
		/// </summary>
		/// <param name="record">The record to deserialize to.</param>
		/// <returns>An extension record instance containing the deserialized record data.</returns>
		public static ExtensionRecord Deserialize(IExtensionDataRecord record)
		{
			// Null JsonData means the XML-to-JSON conversion has not been run; the message
			// explains the upgrade step.
			Condition.Requires(record.JsonData,"JsonData").IsNotNull("JsonData may not be null. \n" + _errorExplanation);

			return JsonDeserializeRecord(record.JsonData);
		}

		private static string XmlSerialize(ExtensionRecord record)
		{
			using (TextWriter textWriter = new StringWriter())
			{
				ExtensionRecordXmlModel.Serialize(textWriter, record.GetXmlModel());
				return textWriter.ToString();
			}
		}

		private static string JsonSerialize(ExtensionRecord record)
		{
			return JsonConvert.SerializeObject(record.GetJsonModel(), _jsonSettings);
		}

		private static ExtensionRecord JsonDeserializeRecord(string json)
		{
			var record = JsonConvert.DeserializeObject<ExtensionRecordJsonModel>(json, _jsonSettings);
			// The JSON model is wrapped into a new ExtensionRecord instead of being returned
			// directly.
			return new ExtensionRecord(record); 
		}

		/// <summary>
		/// Given an extension row, serializes its content to XML and JSON as strings.
		/// </summary>
		/// <param name="row">The extension row to serialize content from</param>
		/// <returns></returns>
		public static ExtensionRecordContent Serialize(ExtensionRow row)
		{
			return new ExtensionRecordContent(XmlSerialize(row), JsonSerialize(row));
		}

		/// <summary>
		/// Given the JSON string interpretation of an extension row's content, deserializes it to an extension row,
		/// returning it.
		/// </summary>
		/// <param name="dataRow">Data definition of the extension row</param>
		/// <returns>An extension row instance containing the deserialized extension row data.</returns>
		public static ExtensionRow Deserialize(ExtensionDataRow dataRow)
		{
			Condition.Requires(dataRow.JsonData, "JsonData").IsNotNull("JsonData may not be null. \n" + _errorExplanation);

			var xml = JsonDeserialize(dataRow.JsonData);
			// Row metadata (LastUpdated, Position, Name) comes from the database row, not from the
			// JSON.
			return new ExtensionRow(xml, dataRow.LastUpdated, dataRow.Position, dataRow.Name);
		}

		private static string JsonSerialize(ExtensionRow row)
		{
			// Rows are written to JSON from the XML model, so both formats share one structure and
			// JsonDeserialize reads it back as that same model type.
			return JsonConvert.SerializeObject(row.GetXmlModel(), _jsonSettings);
		}

		private static string XmlSerialize(ExtensionRow row)
		{
			using (TextWriter textWriter = new StringWriter())
			{
				ExtensionRowXmlModel.Serialize(textWriter, row.GetXmlModel()); 
				return textWriter.ToString();
			}
		}

		private static ExtensionRowXmlModel JsonDeserialize(string json)
		{
			var rowModel = JsonConvert.DeserializeObject<ExtensionRowXmlModel>(json, _jsonSettings);
			return rowModel;
		}
		/// <summary>
		/// The XML form of rows is never read here; JsonDeserialize is the only path used.
		/// </summary>
		private static ExtensionRowXmlModel XmlDeserialize(string xml)
		{
			using (TextReader textReader = new StringReader(xml))
			{
				return XmlSerializerSingleton<ExtensionRowXmlModel>.Deserialize(textReader);
			}
		}
	}
}
