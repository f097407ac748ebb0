/*
 * Replayable operations on dossiers, cases, parties and groups. Unknown is zero, so a default
 * value means Unknown, and the rest count up from one.
 */
namespace PrivaVia.Product.F2.Common.DossierOperations
{
	public enum ReplayActionsEnum
	{
		Unknown = 0,
		SetDossierResponsible,
		ChangeDossierAccessType,
		ChangeDocumentAccessTypeForDossier,
		CopyDossierToCase,
		ArchiveDossier,
		UnArchiveDossier,
		CloseDossier,
		ReopenDossier,
		AddSupplementaryPartiesToDossier,
		LinkDossierToCase,
		CloseRelatedDossier,
		ImportCaseTemplates,
		UnlinkCaseFromDossier,
		RenameDossier,
		AddRoleToParty,
		AddUserToSecurityGroup
	}
}
