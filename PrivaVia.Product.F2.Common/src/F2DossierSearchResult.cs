using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;

namespace PrivaVia.Product.F2.Common
{
	/// <summary>
	/// Dossiers found by a search, with the search's status. With serializeDossiers the dossiers
	/// are also handed on as zipped JSON (SerializedDossiers), which large lists travel in.
	/// </summary>
	[Serializable]
	public class F2DossierSearchResult
	{
		public List<F2Dossier> Dossiers { get; set; }

		/// <summary> Identifies the query, so that a client can ask whether its result changed. </summary>
		public string QueryId { get; set; }

		public F2DossierSearchResultStatusCode StatusCode { get; set; }

		public F2DossierSearchResultCompression Compression { get; set; }

		public byte[] SerializedDossiers { get; set; }

		public F2DossierSearchResult()
		{
			Dossiers = new List<F2Dossier>();
		}

		public F2DossierSearchResult(List<F2Dossier> dossiers, string queryId = null,
			F2DossierSearchResultStatusCode statusCode = F2DossierSearchResultStatusCode.Ok, bool serializeDossiers = false)
		{
			Dossiers = dossiers;
			QueryId = queryId;
			StatusCode = statusCode;
			if (!serializeDossiers)
				return;
			Compression = F2DossierSearchResultCompression.Zip;
			using (var stream = new MemoryStream())
			{
				using (var zip = new GZipStream(stream, CompressionMode.Compress))
				{
					var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dossiers));
					zip.Write(json, 0, json.Length);
				}
				SerializedDossiers = stream.ToArray();
			}
		}
	}

	/// <summary>
	/// Compression algorithm
	/// </summary>
	public enum F2DossierSearchResultCompression
	{
		/// <summary>No compression</summary>
		None,
        
		/// <summary>Zip compression</summary>
		Zip
	}

	/// <summary>
	/// Search status
	/// </summary>
	public enum F2DossierSearchResultStatusCode
	{
		/// <summary>
		/// Ok
		/// </summary>
		Ok,
        
		/// <summary>
		/// Last query not found and updated
		/// </summary>
		NotModified
	}
}
