using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.DocumentEditors;
using PrivaVia.Utility;
using LockingDomainEvents = PrivaVia.Cabinet.Server.Server.Locking.DomainEvents;
using PrivaVia.Cabinet.Server.Server;
using log4net;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Database;
using System.Data.SqlClient;
using PrivaVia.Cabinet.Server.Server.Locking.DomainEvents;

namespace PrivaVia.Cabinet.Server.Server
{
	/// <summary>
	/// Service facade over DocumentEditorsHandler that records, queries and clears edit control of
	/// document, dossier and approval keys on behalf of CurrentUser.
	/// </summary>
	public class DocumentEditorsService
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(DocumentEditorsService));

		protected EsdhUserInfo CurrentUser { get; set; }

		/// <summary>
		/// Parameterless form takes the user from the container's current-user context, so each
		/// instance acts for whoever is current when it is constructed.
		/// </summary>
		public DocumentEditorsService() : this(ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo) { }
		public DocumentEditorsService(EsdhUserInfo currentUser)
		{
			this.CurrentUser = currentUser;
		}

		#region Document Editor Info and Editing control methods

		#region DocBeginEditKey

		/// <summary>
		/// Stores a database record with the user who has taken edit control of the document.
		/// Method doesn't check whether the document already has been taken for edit by an other user.
		/// </summary>
		/// <param name="documentKey">The document key (given with DocumentKey(long documentNodeId) class).</param>
		public void DocBeginEditKey(string documentKey, string sessionId)
		{
			DocumentEditorsHandler.DocumentEditBegin(documentKey, sessionId, CurrentUser);
		}

		#endregion

		#region DocEndEditKeyForCurrentUser

		/// <summary>
		/// Removes the database record with this user as edit control of the document.
		/// Removes the edit control only if it belongs to this user.
		/// </summary>
		/// <param name="documentKey">The document key (given with DocumentKey(long documentNodeId) class).</param>
		public void DocEndEditKeyForCurrentUser(string documentKey)
		{
			DocumentEditorsHandler.DocumentEditEnd(documentKey, CurrentUser.StaffId);
		}

		#endregion

		#region ClearDocumentEditors

		/// <summary>
		/// Removes the database records with all edit-control of the document, no matter which user has taken control.
		/// </summary>
		/// <param name="nodeId">The document node id.</param>
		public void ClearDocumentEditors(long nodeId)
		{
			// Editors are collected before ClearEditors runs, because afterwards there would be no
			// one left to report in the event.
			var affectedStaffIds = GetAllDocumentEditors(nodeId).Select(editor => editor.UserId).ToList();
			// The event is raised before the records are removed, so handlers still see the
			// editors as present.
			PrivaVia.Utility.DomainEvents.Raise(new DocumentEditorsTerminatedDomainEvent
			{
				NodeId = nodeId,
				AffectedStaffIds = affectedStaffIds
			});

			DocumentEditorsHandler.ClearEditors(nodeId);
			// The log entry needs the document info, and this call can throw on missing access
			// after the editors have already been cleared.
			Document doc = DocHandler.GetDocumentInfo(nodeId, -1, CurrentUser, false, "You do not have access to this document");
			LogDB.WriteForcedCancelDocumentEdit(CurrentUser, doc);
		}

		public void ClearDossierEditors(long nodeId)
		{
			// Same order as ClearDocumentEditors, but the log entry takes only the node id, so no
			// document lookup is done.
			var affectedStaffIds = GetAllDocumentEditors(nodeId).Select(editor => editor.UserId).ToList();
			PrivaVia.Utility.DomainEvents.Raise(new DocumentEditorsTerminatedDomainEvent
			{
				NodeId = nodeId,
				AffectedStaffIds = affectedStaffIds
			});

			DocumentEditorsHandler.ClearEditors(nodeId);
			LogDB.WriteForcedCancelDossierEdit(CurrentUser, nodeId);
		}

		public void ClearEditKeysWithSpecialization(string documentKey, EditorSpecializationEnum specialization)
		{
			DocumentEditorsHandler.ClearEditKeysWithSpecialization(documentKey, specialization);
		}

		#endregion

		#region TryDocBeginEditKey

		/// <summary>
		/// Stores a database record with the user who has taken edit control of the document.
		/// </summary>
		/// <param name="documentKey">The document key (given with DocumentKey(long documentNodeId) class).</param>
		/// <returns>Returns true if no-one else has control of the document, otherwise false.</returns>
		public bool TryDocBeginEditKey(string documentKey, string sessionId)
		{
			// GetDocumentEditors leaves out the current user, so the current user taking the key
			// again still succeeds.
			if (!(DocumentEditorsHandler.GetDocumentEditors(documentKey, CurrentUser).Count > 0))
			{
				DocumentEditorsHandler.DocumentEditBegin(documentKey, sessionId, CurrentUser);
				return true;
			}
			return false;
		}

		#endregion

		#region TryBeginLocalEditFromNodeId

		public bool TryBeginLocalEditFromNodeId(Product.F2.Common.Documents.TryBeginLocalEditFromNodeIdArgs args, string sessionId)
		{
			var allEditors = DocumentEditorsHandler.GetAllDocumentEditors(NodeBase.DocumentLockKey(args.DocumentNodeId), CurrentUser);

			// Refuses when anyone else holds the key, or when the current user holds it in any
			// mode other than Local.
			if (allEditors.Any(de => de.UserId != CurrentUser.StaffId || de.EditorSpecialization != EditorSpecializationEnum.LocalEditor))
				return false;

			// The approval check is skipped once the user has confirmed, or when there is no
			// dossier (id 0 or below).
			if (!args.Confirmed && args.DossierNodeId > 0)
			{
				string documentKey = $"doc-{args.DossierNodeId}";
				// The key is built from the dossier id, e.g. dossier 42 gives "doc-42", and
				// checked for an active approval before local edit begins.
				new CanExecuteTest().TestCanExecute(() => CanExecuteTestMethods.ThrowIfDossierHasActiveApproval(documentKey, true, CurrentUser));
			}

			DocumentEditorsHandler.DocumentEditBegin(
				NodeBase.DocumentLockKey(args.DocumentNodeId),
				sessionId,
				CurrentUser,
				null,
				EditorSpecializationEnum.LocalEditor);
			return true;
		}

		#endregion

		#region TryOfficeBeginEditFromNodeId

		/// <summary>
		/// Stores a database record with the user who has taken edit control of the document.
		/// </summary>
		/// <param name="documentNodeId">The document node id.</param>
		/// <returns>Returns null if no-one else has control of the document, otherwise the other editors.</returns>
		public List<F2ConcurrentEditorInfo> TryOfficeBeginEditFromNodeId(long documentNodeId, string sessionId)
		{
			// A user with Office editor lock can have more than one editor.
			// This can happen if eg workspaceeditor and microsoft word edits the same document in parallel.
			// When first webdav request comes in there will not be any locks and other approvers can not
			// taken edit, but if another request (from word) is sent then all other editors will be removed
			// and the new approver will have access to take document due to the office-lock.

			var otherEditorsThanOfficeEditors = DocumentEditorsHandler.GetAllDocumentEditors(NodeBase.DocumentLockKey(documentNodeId), CurrentUser).Where(e => e.EditorSpecialization != EditorSpecializationEnum.OfficeEditor);
			// Office locks held by others never block; only editors with another specialization
			// are returned, and the first such editor stops the call.
			if (otherEditorsThanOfficeEditors.Any())
				return otherEditorsThanOfficeEditors.ToList();

			DocumentEditorsHandler.DocumentEditBegin(
				NodeBase.DocumentLockKey(documentNodeId),
				sessionId,
				CurrentUser,
				null,
				EditorSpecializationEnum.OfficeEditor);
			return null;
		}

		#endregion

		#region TryDocEndEditKey

		public bool TryDocEndEditKey(string documentKey)
		{
			// Ends the current user's control only when no other user holds the key; when others
			// do, nothing is removed and false is returned.
			if (!(DocumentEditorsHandler.GetDocumentEditors(documentKey, CurrentUser).Count > 0))
			{
				DocumentEditorsHandler.DocumentEditEnd(documentKey, CurrentUser);
				return true;
			}
			return false;
		}

		#endregion

		#region DocForceEndEditKey

		/// <summary>
		/// Removes the database-record for edit-control from the document for another user and starts session edit.
		/// </summary>
		/// <param name="documentKey">The document key (given with DocumentKey(long documentNodeId) class).</param>
		/// <param name="staffId">The staff id belonging to the user who has "overtaken" the document.</param>
		public void DocForceEndEditKey(string documentKey, int staffId, string sessionId)
		{
			// The other user's record is removed before the current user's is written, so both
			// never hold the key at the same time.
			DocumentEditorsHandler.DocumentEditEnd(documentKey, staffId);
			DocumentEditorsHandler.DocumentEditBegin(documentKey, sessionId, CurrentUser);
		}

		#endregion

		#region GetDocumentEditorsKey

		/// <summary>
		/// Get information about other users with edit control of given key, except the current user himself.
		/// </summary>
		/// <param name="documentKey">The document key (given with DocumentKey(long documentNodeId) class).</param>
		/// <returns>An instance of DocumentEditorInfo, containing db-stored information about the user 
		/// which has taken edit-control of the document.</returns>
		public List<F2ConcurrentEditorInfo> GetDocumentEditorsKey(string documentKey)
		{
			return DocumentEditorsHandler.GetDocumentEditors(documentKey, CurrentUser);
		}

		/// <summary>
		/// Get information about other users with edit control of given key, except the current user himself.
		/// </summary>
		/// <param name="documentNodeId">The document node id.</param>
		/// <returns>An instance of DocumentEditorInfo, containing db-stored information about the user 
		/// which has taken edit-control of the document.</returns>
		public List<F2ConcurrentEditorInfo> GetNonOfficeDocumentEditorsKey(long documentNodeId)
		{
			var result = new List<F2ConcurrentEditorInfo>();
			// The third argument passes false, unlike the other GetDocumentEditors calls; Office
			// editors are then filtered out here.
			var editors = DocumentEditorsHandler.GetDocumentEditors(NodeBase.DocumentLockKey(documentNodeId), CurrentUser, false);
			foreach(F2ConcurrentEditorInfo editor in editors)
				if(editor.EditorSpecialization != EditorSpecializationEnum.OfficeEditor)
					result.Add(editor);
			return result;
		}

		#endregion

		#region GetAllDocumentEditors

		/// <summary>
		/// Get information about all users with edit control of given key, including the current user himself.
		/// </summary>
		/// <param name="documentNodeId">The document node id.</param>
		/// <returns>An instance of DocumentEditorInfo, containing db-stored information about the user 
		/// which has taken edit-control of the document.</returns>
		public List<F2ConcurrentEditorInfo> GetAllDocumentEditors(long documentNodeId)
		{
			// Builds the same "doc-" key that the dossier methods use, e.g. node 7 gives "doc-7".
			return GetAllDocumentEditorsKey($"doc-{documentNodeId}");
		}

		/// <summary>
		/// Get information about all users with edit control of given key, including the current user himself.
		/// </summary>
		/// <param name="documentKey">The document key (given with DocumentKey(long documentNodeId) class).</param>
		/// <returns>An instance of DocumentEditorInfo, containing db-stored information about the user
		/// which has taken edit-control of the document.</returns>
		public List<F2ConcurrentEditorInfo> GetAllDocumentEditorsKey(string documentKey)
		{
			return DocumentEditorsHandler.GetAllDocumentEditors(documentKey, CurrentUser);
		}
		#endregion GetAllDocumentEditors
		#region GetRelatedDocumentEditors

		/// <summary>
		/// Get information about other users with edit control of at least one childnote belonging to ancestor, except the current user himself.
		/// </summary>
		/// <param name="ancestorNodeId">The node id</param>
		/// <returns>An instance of DocumentEditorInfo, containing db-stored information about the user 
		/// which has taken edit-control of the document.</returns>
		public List<F2ConcurrentEditorInfo> GetRelatedDocumentEditors(long ancestorNodeId)
		{
			return DocumentEditorsHandler.GetRelatedDocumentEditors(ancestorNodeId, CurrentUser);
		}
		#endregion GetRelatedDocumentEditors
		#region GetAllRelatedDocumentEditors

		/// <summary>
		/// Get information about other users with edit control of at least one childnote belonging to ancestor, including the user himself.
		/// </summary>
		/// <param name="ancestorNodeId">The node id</param>
		/// <returns>An instance of DocumentEditorInfo, containing db-stored information about the user 
		/// which has taken edit-control of the document.</returns>
		public List<F2ConcurrentEditorInfo> GetAllRelatedDocumentEditors(long ancestorNodeId)
		{
			return DocumentEditorsHandler.GetAllRelatedDocumentEditors(ancestorNodeId, CurrentUser);
		}
		#endregion GetAllRelatedDocumentEditors

		#region DocumentEditorExists

		/// <summary>
		/// Check if a specific user has edit control of the document.
		/// </summary>
		/// <param name="documentKey">The document key (given with DocumentKey(long documentNodeId) class).</param>
		/// <param name="staffId">The staff id which will be validated for edit control of the document.</param>
		/// <param name="editorSpecialization">The editor specialization to filter current editors by.</param>
		/// <returns></returns>
		public bool DocumentEditorExists(string documentKey, int staffId, EditorSpecializationEnum editorSpecialization = EditorSpecializationEnum.None)
		{
			return DocumentEditorsHandler.DocumentEditorExists(documentKey, staffId, editorSpecialization);
		}

		#endregion

		#region HasDocumenEditors (multiple)
		/// <summary>
		/// Filters a given list of DocumentNodeIds to those which contain any active editor.
		/// </summary>
		/// <param name="documentNodeIds"></param>
		/// <param name="skipGivenUser"></param>
		/// <returns></returns>
		public List<long> HasDocumenEditors(List<long> documentNodeIds, bool skipGivenUser = true)
		{
			List<long> documentsWithEditors = new List<long>();
			foreach (long nodeId in documentNodeIds)
			{
				// Each node costs one handler query; an empty input list returns an empty list.
				List<F2ConcurrentEditorInfo> editors = skipGivenUser
					? DocumentEditorsHandler.GetDocumentEditors($"doc-{nodeId}", CurrentUser)
					: DocumentEditorsHandler.GetAllDocumentEditors($"doc-{nodeId}", CurrentUser);

				if (editors.Count > 0)
				{
					documentsWithEditors.Add(nodeId);
				}
			}

			return documentsWithEditors;
		}
		#endregion

		/// <summary>
		/// Runs a method while exclusively holding a lock for this specific document
		/// Useful for executing a block while noone else can access the document resource.
		/// </summary>
		/// <param name="documentKey"></param>
		/// <param name="f"></param>
		public void AcquireExclusiveDocumentLockAndExecute(string documentKey, Action f)
		{
			// Wraps the Action so both overloads share one lock-and-release path.
			AcquireExclusiveDocumentLockAndExecute(documentKey, () =>
			{
				f();
				return true;
			});
		}

		/// <summary>
		/// Runs a method while exclusively holding a lock for this specific document
		/// Useful for executing a block while noone else can access the document resource.
		/// </summary>
		/// <param name="documentKey"></param>
		/// <param name="f"></param>
		public T AcquireExclusiveDocumentLockAndExecute<T>(string documentKey, Func<T> f)
		{
			// The user comes from the current context, not from CurrentUser, so the lock is owned
			// by whoever is calling at run time.
			var cui = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
			var db = new DBHandler(true);
			bool hasLock = false;

			try
			{
				// The lock is taken in its own transaction that commits before f runs, so f does
				// not run inside the locking transaction.
				db.ExecuteInTransaction(() =>
				{
					Logger.Debug($"Aquire lock on '{documentKey}' for user staff ID {cui.CurrentUserInfo.StaffId}.");
					// Can-execute tests are skipped, so taking the lock depends only on the
					// exclusive edit begin.
					DocumentEditorsHandler.DocumentExclusiveEditBegin(
						db,
						documentKey,
						cui.CurrentUserInfo.SessionGuid?.ToString(),
						cui.CurrentUserInfo,
						new CanExecuteTest { SkipCanExecuteTest = true });
					Logger.Debug($"Got lock '{documentKey}' for user staff ID {cui.CurrentUserInfo.StaffId}.");
					// Set only after the begin succeeded, so a failed acquire never releases a
					// lock held by someone else.
					hasLock = true;
				});
				return f();
			}
			finally
			{
				if (hasLock)
				{
					// Only deadlocks are retried; when retries run out, the failure is logged and
					// the exception from f, if any, is left to propagate.
					ExceptionRetryManager.Retry<SqlException>(() =>
					{
						db.ExecuteInTransaction(() =>
						{
							Logger.Debug($"Release lock on '{documentKey}' for user staff ID {cui.CurrentUserInfo.StaffId}.");
							DocumentEditorsHandler.DocumentEditEnd(db, documentKey, cui.CurrentUserInfo.StaffId);
							Logger.Debug($"Released lock on '{documentKey}' for user staff ID {cui.CurrentUserInfo.StaffId}.");
						});
					}, ex => DBHandler.IsDeadlockException(ex), ex =>
					{
						Logger.Error($"Failed to release document editor lock for '{documentKey}', user staff ID '{cui.CurrentUserInfo.StaffId}'.");
					});
				}
			}
		}

		#region Dossier methods

		/// <summary>
		/// Get information about users who've taken edit control of the dossier's output and/or approval, including all users.
		/// </summary>
		/// <param name="dossierNodeId">The documentPart dossier node id.</param>
		/// <returns>A list with an instance of DocumentEditorInfo for each user, containing db-stored information about all users
		/// who have taken edit-control of the dossier.</returns>
		public List<F2ConcurrentEditorInfo> GetDossiersEditors(long dossierNodeId)
		{
			//  This method returns both all users no matter which ways they take control,
			//  and users who has taken control of a partial process (output or approval).
			//  Then some users might be unwanted 
			//  (ie if someone has taken edit of the overall dossier process, 
			//  there is no need to show the same users again as partial process editor).
			//  But it returns users from both partiel process, 
			//  since both processes might be ok to take but not the overall process.
			var editors = GetDocumentEditorsKey($"doc-{dossierNodeId}");
			// Editors of the "doc-" and "approval-" keys are joined with no de-duplication, so one
			// user holding both appears twice.
			editors.AddRange(GetDocumentEditorsKey($"approval-{dossierNodeId}"));
			return editors;
		}
		#endregion

		#region Dossier Partial Processes Methods

		/// <summary>
		/// Handles logging of document take-edit and takes sessionMode (or web) edit control at the same time.
		/// </summary>
		/// <param name="dossierNodeId">The documentPart dossier node id.</param>
		/// <returns>Returns true if no-one else has control of the document, otherwise false.</returns>
		public bool TryDossierBeginEdit(long dossierNodeId, string sessionId, bool skipCanExecuteTests)
		{
			// The dossier is taken only when neither its output key nor its approval key is held
			// by another user.
			if (DocumentEditorsHandler.GetDocumentEditors("doc-" + dossierNodeId.ToString(), CurrentUser).Count == 0)
			{
				if (DocumentEditorsHandler.GetDocumentEditors("approval-" + dossierNodeId.ToString(), CurrentUser).Count == 0)
				{
					DocumentEditorsHandler.DocumentEditBegin(
						"doc-" + dossierNodeId.ToString(),
						sessionId,
						CurrentUser,
						new CanExecuteTest { SkipCanExecuteTest = skipCanExecuteTests });
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Removes the database-record for edit-control from the document for another user and starts sessionsmode (and web) edit.
		/// </summary>
		/// <param name="dossierNodeId">The documentPart dossier node id.</param>
		/// <param name="staffId">The staff id belonging to the user who has "overtaken" the document.</param>
		public void DossierForceEndEdit(long dossierNodeId, int staffId, string sessionId, bool skipCanExecuteTests)
		{
			//  In case other user have taken edit of output but not approval, we still need to release that.
			if (DocumentEditorsHandler.GetDocumentEditors("Approval-" + dossierNodeId.ToString(), CurrentUser).Count > 0)
				DocumentEditorsHandler.DocumentEditEnd("Approval-" + dossierNodeId.ToString(), staffId);
			if (DocumentEditorsHandler.GetDocumentEditors("doc-" + dossierNodeId.ToString(), CurrentUser).Count > 0)
				DocumentEditorsHandler.DocumentEditEnd("doc-" + dossierNodeId.ToString(), staffId);
			// The begin runs even when neither release happened.
			DocumentEditorsHandler.DocumentEditBegin("doc-" + dossierNodeId.ToString(), sessionId, CurrentUser, new CanExecuteTest { SkipCanExecuteTest = skipCanExecuteTests });
		}
		#endregion

		#region Dossier Partial Processes Approval Return is GetDocumentEditorsKey
		#region Dossier Partial Processes Approval
		/// <summary>
		/// Handles logging of document take-approval and takes sessionMode (or web) edit control at the same time.
		/// </summary>
		/// <param name="dossierNodeId">The documentPart dossier node id.</param>
		/// <returns>Returns true if no-one else has control of the document, otherwise false.</returns>
		public bool TryApprovalBeginEdit(long dossierNodeId, string sessionId)
		{
			// The same two-key check as TryDossierBeginEdit, but this takes the approval key and
			// not the output key.
			if (DocumentEditorsHandler.GetDocumentEditors("doc-" + dossierNodeId.ToString(), CurrentUser).Count == 0)
			{
				if (DocumentEditorsHandler.GetDocumentEditors("approval-" + dossierNodeId.ToString(), CurrentUser).Count == 0)
				{
					DocumentEditorsHandler.DocumentEditBegin("approval-" + dossierNodeId.ToString(), sessionId, CurrentUser);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Removes the database-record for edit-control from the document for another user and starts sessionsmode (and web) edit.
		/// </summary>
		/// <param name="dossierNodeId">The documentPart dossier-Id</param>
		/// <param name="staffId">The staff id belonging to the user who has "overtaken" the document.</param>
		public void ApprovalForceEndEdit(long dossierNodeId, int staffId, string sessionId)
		{
			//  In case other user have taken edit of output but not approval, we still need to release output.
			if (DocumentEditorsHandler.GetDocumentEditors("Approval-" + dossierNodeId.ToString(), CurrentUser).Count > 0)
				DocumentEditorsHandler.DocumentEditEnd("Approval-" + dossierNodeId.ToString(), staffId);
			if (DocumentEditorsHandler.GetDocumentEditors("doc-" + dossierNodeId.ToString(), CurrentUser).Count > 0)
				DocumentEditorsHandler.DocumentEditEnd("doc-" + dossierNodeId.ToString(), staffId);
			// The key taken here uses the capitalised "Approval-" prefix.
			DocumentEditorsHandler.DocumentEditBegin("Approval-" + dossierNodeId.ToString(), sessionId, CurrentUser);
		}
		#endregion
		#endregion

		#endregion
	}
}
