/*
 * Describes the documents attached to one approval process version. A per-document record holds
 * node, version and deletion flags, and a container ties a list of these records to a version id
 * and dossier version.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.Versions
{
	public class ApprovalProcessDocumentVersionDTO
	{
		public long? NodeId { get; set; }

		public long? Document_Id { get; set; }

		public long? Parent_Id { get; set; }

		public bool IsAttachedDossier { get; set; }

		public long VersionNumber { get; set; }

		public long TotalNumberOfVersions { get; set; }

		public string Title { get; set; }

		public string FileExtension { get; set; }
		
		public bool IsAttachedDossierDocument { get; set; }

		public bool IsDossierDocument { get; set; }

		public bool IsDeleted { get; set; }

		public Common.Document Document { get; set; }
	}

	public class ApprovalProcessVersionDocumentsDTO
	{
		public long Id { get; set; }
		
		public int DossierVersion { get; set; }

		public bool NoAccess { get; set; }

		public List<ApprovalProcessDocumentVersionDTO> Documents { get; set; }

		/// <summary>
		/// Documents starts as an empty list, so callers can add to it and enumerate it without a
		/// null check.
		/// </summary>
		public ApprovalProcessVersionDocumentsDTO()
		{
			Documents = new List<ApprovalProcessDocumentVersionDTO>();
		}
	}
}
