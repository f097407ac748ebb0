/*
 * Maps a WorkingDocuments row describing a working file, its staff owner, host, size and MD5
 * checksum, with dossier details and document type derived in SQL. Name and Extension split
 * FileName at its last dot and are not stored.
 */
using System;
using PrivaVia.Database.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common
{
	/// <summary>
	/// XmlInclude lets XmlSerializer handle AutosaveRecoveryWorkingDocument instances wherever this
	/// type is declared.
	/// </summary>
	[PrivaVia.Database.Generic.Relation("WorkingDocuments")]
	[XmlInclude(typeof(AutosaveRecoveryWorkingDocument))]
	public class WorkingDocumentInfo
	{
        public WorkingDocumentInfo()
        {
        }

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
		public int Id { get; set; }
		public long? DocumentNodeId { get; set; }
		public short? DocumentVersion { get; set; }
		public string FileName { get; set; }
		public long ContentSize { get; set; }
		public string Md5 { get; set; }
		public int StaffId { get; set; }
		public string HostName { get; set; }
		public DateTime LastModified { get; set; }
		/// <summary>
		/// Prefers the directly joined dossier and falls back to the attached one; the next two
		/// derived columns follow the same rule.
		/// </summary>
		[Mapping(Field.Derived, Sql = "case when EsdhDossierBase.Title is null then attachedEsdhDossierBase.Title else EsdhDossierBase.Title end")]
		public string DossierTitle { get; set; }
		[Mapping(Field.Derived, Sql = "case when F2Dossier.DocumentNumber is null then attachedF2Dossier.DocumentNumber else F2Dossier.DocumentNumber end")]
		public long? DossierDocumentNumber { get; set; }
		[Mapping(Field.Derived, Sql = "case when F2Dossier.nodeId is null then attachedF2Dossier.nodeId else F2Dossier.nodeId end")]
		public long? DossierNodeId { get; set; }
		/// <summary>
		/// Document type of the active Documents row for this node, or 0 when there is none.
		/// </summary>
		[Mapping(Field.Derived, Sql = "isnull((select top 1 F2DocumentType from Documents where documentNodeId = Nodeid AND active = 1), 0)")]
		public F2DocumentType? F2DocumentType { get; set; }
		/// <summary>
		/// "report.v2.docx" gives Name "report.v2" and Extension ".docx", with the dot kept in the
		/// extension.
		/// </summary>
		[Mapping(Field.Ignored)]
		public string Name
		{
			get
			{
				var lastDotIndex = this.FileName.LastIndexOf('.');
				if (lastDotIndex == -1)
					return this.FileName;
				return this.FileName.Substring(0, lastDotIndex);
			}
		}
		[Mapping(Field.Ignored)]
		public string Extension
		{
			get
			{
				var lastDotIndex = this.FileName.LastIndexOf('.');
				if (lastDotIndex == -1)
					return this.FileName;
				return this.FileName.Substring(lastDotIndex);
			}
		}

		[Mapping(Field.Ignored)]
		public bool IsExistingDocument
		{
			get
			{
				return this.DocumentNodeId != null;
			}
		}

		public bool IsFromOtherMachine(string hostName)
		{
			// False when no host is recorded; the comparison is exact and case-sensitive, so "PC1"
			// and "pc1" count as different machines.
			return this.HostName != null && this.HostName != hostName;
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", this.FileName, this.DossierTitle);
		}
	}
}
