/*
 * Serializable carrier for a dossier's mail options: its own id, the owning dossier node id, the
 * secure-send flag and per-document format options.
 */
using System;

namespace PrivaVia.Product.F2.Common.DossierOperations
{
	/// <summary>
	/// Mail options, transferable between server and client
	/// </summary>
	[Serializable]
	public class DossierMailOptionsDTO
	{
		#region Properties
		public long Id { get; set; }
		public Int64 Dossier_NodeId { get; set; }
		public bool SecureSend { get; set; }
		public DocumentFormatOptionsDTO[] FormatOptions { get; set; }
		#endregion

		#region Constructors
		public DossierMailOptionsDTO()
		{
		}

		public DossierMailOptionsDTO(DossierMailOptionsDTO original)
		{
			Id = original.Id;
			Dossier_NodeId = original.Dossier_NodeId;
		}

		public DossierMailOptionsDTO(long id, long dossier_NodeId, bool secureSend)
		{
			Id = id;
			Dossier_NodeId = dossier_NodeId;
			SecureSend = secureSend;
			// Starts FormatOptions as an empty array, so callers can iterate it without a null
			// check.
			FormatOptions = new DocumentFormatOptionsDTO[0];
		}
		#endregion
	}
}
