using System.IO.Compression;

namespace PrivaVia.Product.F2.Common
{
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
