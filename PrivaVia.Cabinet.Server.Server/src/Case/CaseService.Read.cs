/*
 * Reads cases with read and write access checks, and builds the merge data for a report about a
 * deleted case. Read picks the checked or the unchecked handler read, ProtectedRead turns a null
 * result into an access-denied error, and VerifyAccessToCase adds an optional node type check and
 * a write check on top of ProtectedRead. The caller fills CaseDeletedReportMergeData field by
 * field, then calls ExtractMergeData to turn the deletion logs, the case and its dossiers into
 * Hashtables. Attached dossiers are grouped by parent node first, then the case data is built,
 * then one entry is built per dossier, which picks up those groups.
 */
namespace PrivaVia.Cabinet.Server.Server.Case
{
	public partial class CaseService
	{
		private sealed partial class CaseDeletedReportMergeData
		{
			/// <summary>
			/// Event log entries of the deletion; ExtractMergeData reads only those whose
			/// DeletedItemType is AttachedDossier or EsdhDossier.
			/// </summary>
			public global::System.Collections.Generic.List<CaseDeletedEventLog> logs;
			public global::PrivaVia.Cabinet.Server.Server.AttachedDossiers.AttachedDossierMergeDataExtractor attachedDossierExtractor;
			/// <summary>
			/// Document merge data keyed by the node id of the dossier or attached dossier that
			/// holds it; it is only read here.
			/// </summary>
			public global::System.Collections.Generic.Dictionary<long, global::System.Collections.Generic.List<global::System.Collections.Hashtable>> attachedDocuments;
			/// <summary>
			/// Attached dossier merge data keyed by the parent node id read for each log;
			/// ExtractMergeData appends to it, so it must be non-null before the call.
			/// </summary>
			public global::System.Collections.Generic.Dictionary<long, global::System.Collections.Generic.List<global::System.Collections.Hashtable>> attachedDossiers;
			/// <summary>
			/// Output: the case merge data, replaced on every ExtractMergeData call.
			/// </summary>
			public global::System.Collections.Hashtable mergeData;
			public global::PrivaVia.Product.F2.Common.F2Case f2Case;
			public global::PrivaVia.Product.F2.Common.Cases.DeleteCaseDTO caseDeletedDTO;
			/// <summary>
			/// May be null, in which case no deleteReason key is set.
			/// </summary>
			public CaseDeletedOperation caseDeletedOperation;
			public global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.F2Dossier> caseDossiers;
			/// <summary>
			/// Output list that must be non-null; it gets one Hashtable per entry of caseDossiers,
			/// in that order.
			/// </summary>
			public global::System.Collections.Generic.List<global::System.Collections.Hashtable> dossierMergeData;
			internal void ExtractMergeData(global::PrivaVia.Product.F2.Common.EsdhUserInfo userInfo)
			{
				global::PrivaVia.Cabinet.Server.Server.F2.AttachedDossierHandler attachedDossierHandler = new global::PrivaVia.Cabinet.Server.Server.F2.AttachedDossierHandler();
				// This pass must run before the dossier loop below, which looks up the groups it
				// builds by dossier node id. Example: two attached-dossier logs whose nodes share
				// parent 42 leave attachedDossiers[42] with two entries, and a case dossier with
				// NodeId 42 later gets both under attacheddossiers.
				foreach (CaseDeletedEventLog log in global::System.Linq.Enumerable.ToList<CaseDeletedEventLog>(global::System.Linq.Enumerable.Where<CaseDeletedEventLog>(logs, (CaseDeletedEventLog l) => l.DeletedItemType == global::PrivaVia.Product.F2.Common.NodeTypes.AttachedDossier))) {
					long parentNodeId = NodeHandler.ReadNodeParentId(log.DeletedNodeId);
					global::PrivaVia.Product.F2.Common.AttachedDossier attachedDossier = attachedDossierHandler.ReadAttachedDossier(log.DeletedNodeId);
					// An attached dossier the handler cannot read is skipped, though its parent id
					// has already been read.
					if (attachedDossier != null) {
						global::System.Collections.Hashtable attachedDossierData = attachedDossierExtractor.ExtractMergeData(attachedDossier, false);
						if (attachedDocuments.ContainsKey(attachedDossier.NodeId)) {
							attachedDossierData["documents"] = attachedDocuments[attachedDossier.NodeId];
							attachedDossierData["hasDocuments"] = true;
						}
						if (attachedDossiers.ContainsKey(parentNodeId))
							attachedDossiers[parentNodeId].Add(attachedDossierData);
						else
							attachedDossiers[parentNodeId] = new global::System.Collections.Generic.List<global::System.Collections.Hashtable> { attachedDossierData };
					}
				}
				mergeData = new CaseMergeDataExtractor().ExtractCaseData(f2Case, false, true, false, false, null);
				mergeData["caseDeleted"] = caseDeletedDTO.CaseDeleted;
				if (global::System.Linq.Enumerable.Any<string>(caseDeletedDTO.ExtractMergeDataErrors))
					mergeData["extracterrors"] = caseDeletedDTO.ExtractMergeDataErrors;
				// The reason is HTML-encoded before ConvertText2HTML, so markup characters in the
				// stored text are escaped before it is formatted.
				if (caseDeletedOperation != null)
					mergeData["deleteReason"] = global::PrivaVia.StringUtility.HtmlTagCleaner.ConvertText2HTML(global::System.Web.HttpUtility.HtmlEncode(caseDeletedOperation.Reason), true);
				global::PrivaVia.Cabinet.Server.Server.Dossier.DossierMergeDataExtractor dossierExtractor = new global::PrivaVia.Cabinet.Server.Server.Dossier.DossierMergeDataExtractor();
				// Node ids of dossiers the logs record as deleted; a case dossier not among them
				// gets dossierDeleted false.
				global::System.Collections.Generic.List<long> deletedDossierIds = global::System.Linq.Enumerable.ToList<long>(global::System.Linq.Enumerable.Select<CaseDeletedEventLog, long>(global::System.Linq.Enumerable.Where<CaseDeletedEventLog>(logs, (CaseDeletedEventLog l) => l.DeletedItemType == global::PrivaVia.Product.F2.Common.NodeTypes.EsdhDossier), (CaseDeletedEventLog d) => d.DeletedNodeId));
				using (global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.F2Dossier>.Enumerator enumerator = caseDossiers.GetEnumerator()) {
					while (enumerator.MoveNext()) {
						global::PrivaVia.Product.F2.Common.F2Dossier dossier = enumerator.Current;
						global::System.Collections.Hashtable dossierData = dossierExtractor.ExtractMergeData(dossier, false, false, false, false, false, true, false, true, null, false, null);
						// Per-dossier extraction errors come from the DTO result whose NodeId
						// matches; no match, or an empty error list, leaves extracterrors unset.
						global::PrivaVia.Product.F2.Common.Cases.DeleteCaseDossierDTO dossierResult = global::System.Linq.Enumerable.FirstOrDefault<global::PrivaVia.Product.F2.Common.Cases.DeleteCaseDossierDTO>(caseDeletedDTO.DossierResults, (global::PrivaVia.Product.F2.Common.Cases.DeleteCaseDossierDTO dr) => dr.NodeId == dossier.NodeId);
						if (dossierResult != null && global::System.Linq.Enumerable.Any<string>(dossierResult.ExtractMergeDataErrors))
							dossierData["extracterrors"] = dossierResult.ExtractMergeDataErrors;
						dossierData["dossierDeleted"] = deletedDossierIds.Contains(dossier.NodeId);
						if (attachedDocuments.ContainsKey(dossier.NodeId)) {
							dossierData["documents"] = attachedDocuments[dossier.NodeId];
							dossierData["hasDocuments"] = true;
						}
						if (attachedDossiers.ContainsKey(dossier.NodeId)) {
							dossierData["attacheddossiers"] = attachedDossiers[dossier.NodeId];
							dossierData["hasAttachedDossiers"] = true;
						}
						dossierMergeData.Add(dossierData);
					}
				}
			}
		}
		/// <summary>
		/// Read needs only a readable case; Write makes VerifyAccessToCase also require
		/// UserHasWriteAccess.
		/// </summary>
		public enum AccessTypeEnum
		{
			Read,
			Write
		}
		private enum OverwriteCanEditCheck
		{
			DoCheck,
			IDontWantTheEditCheck
		}

		/// <summary>
		/// Null when the case does not exist or the user cannot read it; checkNodeReadRight false
		/// reads it past the node access checks.
		/// </summary>
		public global::PrivaVia.Product.F2.Common.F2Case Read(long caseNodeId, bool useLock = false, bool checkNodeReadRight = true)
		{
			return checkNodeReadRight ? CaseHandler.Read(caseNodeId, useLock) : CaseHandler.ReadWithoutNodeAccessChecks(caseNodeId, useLock);
		}

		public global::PrivaVia.Product.F2.Common.F2Case ProtectedRead(long caseNodeId, bool useLock = false, bool checkNodeReadRight = true)
		{
			global::PrivaVia.Product.F2.Common.F2Case f2Case = Read(caseNodeId, useLock, checkNodeReadRight);
			if (f2Case == null)
				ThrowAccessDeniedException(caseNodeId);
			return f2Case;
		}

		/// <summary>
		/// A missing case and one the user cannot read give the same error.
		/// </summary>
		private void ThrowAccessDeniedException(long caseNodeId)
		{
			throw new global::PrivaVia.ErrorHandling.AccessDeniedException(_("User with staff id: {0} doesn't have read access to case with nodeid: {1}", CurrentUserInfo.StaffId, caseNodeId),
				_("Either the case does not exist or you do not have access to it"), false);
		}

		/// <summary>
		/// The case number of each given case node id.
		/// </summary>
		public global::System.Collections.Generic.Dictionary<long, string> GetCaseNumbers(global::System.Collections.Generic.IEnumerable<long> caseNodeIds) => CaseHandler.GetCaseNumbers(caseNodeIds);

		/// <summary>
		/// Reads the case, or throws when it is missing, not readable, or (for Write) not writable;
		/// ValidateType first checks that the node is a case at all.
		/// </summary>
		public global::PrivaVia.Product.F2.Common.F2Case VerifyAccessToCase(long CaseNodeId, AccessTypeEnum AccessType, bool UseLock = false, bool ValidateType = false)
		{
			// The type check runs before any case read, so a non-case node fails with a validation
			// error rather than the access-denied one.
			if (ValidateType && global::PrivaVia.Cabinet.Server.Server.NodeHandler.ReadNodeType(CaseNodeId) != global::PrivaVia.Product.F2.Common.NodeTypes.EsdhCase)
				throw new global::PrivaVia.ErrorHandling.ValidationException(_("The node with nodeid: {0} is not a case", CaseNodeId));
			// ProtectedRead keeps the node read-right check on, so the write check only ever sees
			// a case the user can read.
			global::PrivaVia.Product.F2.Common.F2Case f2Case = ProtectedRead(CaseNodeId, UseLock);
			if (AccessType == AccessTypeEnum.Write && !f2Case.UserHasWriteAccess)
				throw new global::PrivaVia.ErrorHandling.AccessDeniedException(_("The user {0} does not have write access to case with nodeid: {1}.", CurrentUserInfo.Username, CaseNodeId),
					_("You do not have write access to the case."), false);
			return f2Case;
		}
	}
}
