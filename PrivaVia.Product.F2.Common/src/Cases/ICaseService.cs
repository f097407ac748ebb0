/*
 * Declares the contract for reading, changing, copying and deleting F2 cases. Reads take a case
 * node id or a case number. Most changes take one args object and return a long. Deletion has its
 * own dry-run call that returns a separate DTO.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Cases
{
	public interface ICaseService
	{
		F2Case ReadF2Case(long caseNodeId);
		F2Case ReadF2CaseByCaseNumber(string caseNumber);
		long CloseCases(CloseCasesArgs args);
		long UpdateResponsibleOnCases(UpdateCaseResponsibleArgs args);
		long AddSupplementaryParties(AddSupplementaryPartiesCaseArgs args);
		long AddParties(AddPartiesArgs args);
		long ChangeDeadlineOnCases(ChangeDeadlineOnCasesArgs args);
		long ChangeJournalPlanOnCases(ChangeJournalPlanOnCasesArgs args);
		/// <summary>
		/// Takes a list of case node ids and returns one list of involved-party DTOs.
		/// </summary>
		System.Collections.Generic.List<CaseInvolvedPartiesDTO> GetInvolvedParties(System.Collections.Generic.List<long> caseNodeIds);
		long AddKeywords(AddKeywordsArgs args);
		long ChangeProgressCode(ChangeProgressCodeArgs args);
		long ChangeDocumenetAccess(ChangeDocumentAccessArgs args);
		long AddAccessRestriction(AddAccessRestrictionArgs args);
		long ReopenCases(ReopenCasesArgs args);
		F2CaseAndRelatedData ReadF2CaseRelated(ReadF2CaseRelatedArgs args);
		CanAddDossierToCaseResult CanAddDossierToCase(CanAddDossierToCaseArgs args);
		CasePreviewDTO GetCasePreview(CasePreviewArgs args);
		/// <summary>
		/// The dry run and DeleteCase take different args types, so a caller can inspect the
		/// dry-run DTO before deleting.
		/// </summary>
		DeleteCaseDryRunDTO DeleteCaseDryRun(DeleteCaseDryRunArgs args);
		DeleteCaseDTO DeleteCase(DeleteCaseArgs args);		
		/// <summary>
		/// Keyed by a user document id, unlike the case node id used by ReadF2Case.
		/// </summary>
		CaseInfoForMouseOver GetCaseInfoForMouseOver(long userDocId);
		CaseLastUpdatedInfoDTO GetCaseLastUpdatedInfo(CaseLastUpdatedInfoArgs args);
		F2Case CopyCase(CopyCaseArgs args);
	}
}
