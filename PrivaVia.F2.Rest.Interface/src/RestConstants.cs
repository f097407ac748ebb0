using Ramone;

namespace PrivaVia.F2.Rest.Interface
{
	/// <summary>
	/// Media types of the casefile REST API.
	/// </summary>
	public static class RestConstants
	{
		public static readonly MediaType CaseFileMediaType = (MediaType)"application/vnd.privavia.casefile+xml";
		public static readonly MediaType CollectionMediaType = (MediaType)"application/vnd.privavia.casefile.collection+xml";
	}
}
