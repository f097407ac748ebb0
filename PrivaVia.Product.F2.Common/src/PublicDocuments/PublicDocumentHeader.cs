/*
 * JWT payload for a public document link. The five lowercase properties hold the standard issuer,
 * subject, audience, issued-at and expiry claims that IBasicJwtPayload requires. The get-only
 * document properties can be set only through the constructor and stay fixed afterwards.
 */
using PrivaVia.JWT;

namespace PrivaVia.Product.F2.Common.PublicDocuments
{
	public class PublicDocumentHeader : IBasicJwtPayload
	{
		public string iss { get; set; }
		public string sub { get; set; }
		public string aud { get; set; }
		public long iat { get; set; }
		public long exp { get; set; }

		public int UserDocId { get; }
		public int CurrentOrganizationId { get; }
		public long ParentNodeId { get; }
		public long DocumentId { get; }
		public string DocumentFileName { get; }
		public string UploadIdentity { get; }

		public PublicDocumentHeader(int userDocId, int currentOrganizationId, long parentNodeId, long documentId, string documentFileName, string uploadIdentity)
		{
			UserDocId = userDocId;
			CurrentOrganizationId = currentOrganizationId;
			ParentNodeId = parentNodeId;
			DocumentId = documentId;
			DocumentFileName = documentFileName;
			UploadIdentity = uploadIdentity;
		}
	}
}
