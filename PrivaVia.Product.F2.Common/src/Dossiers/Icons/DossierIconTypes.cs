namespace PrivaVia.Product.F2.Common.Dossiers.Icons
{
	/// <summary>
	/// The values are implicit and follow declaration order, so M4Mail and NgDP come after
	/// TaskDossier. Inserting a member renumbers every icon after it. Unknown is 0, which is also
	/// the default for an unset value.
	/// </summary>
	public enum DossierIconTypes
	{
		/// <summary>
		/// Unknown type (should not occur)
		/// </summary>
		Unknown,

		/// <summary>
		/// Draft dossier
		/// </summary>
		DossierDraft,

		/// <summary>
		/// Dossier that has never been read, but has text
		/// </summary>
		DossierText,

		/// <summary>
		/// Dossier that has been read by some recipient
		/// </summary>
		DossierRead,

		/// <summary>
		/// Dossier that has not been read by any recipients
		/// </summary>
		DossierUnread,

		Requisition,

		PlainMail,

		MailInvitation,

		ApprovalProcess,

		/// <summary>
		/// Output manager PDF
		/// </summary>
		OutputManager,

		/// <summary>
		/// Output manager delayed PDF
		/// </summary>
		DelayedOutputManager,

		DigitalMail,

		BOM,

		/// <summary>
		/// Task dossier
		/// </summary>
		TaskDossier,

		/// <summary>
		/// Dossier delivered by M4Mail
		/// </summary>
		M4Mail,

		/// <summary>
		/// Dossier to be printed by Nets
		/// </summary>
		NgDP
	}

}
