using System;
using System.Collections.Generic;
using log4net;


using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Database;
using PrivaVia.DocumentEditors;
using PrivaVia.Product.F2.Common;
using PrivaVia.Locking;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.Rebus;
using PrivaVia.Windows.ErrorHandling;
using PrivaVia.Utility;


namespace PrivaVia.Cabinet.Server.Server.Locking
{
	/// <summary>
	/// Public methods without the WithoutDoRequest suffix wrap their work in a Rebus transaction
	/// scope and a database transaction. The WithoutDoRequest variants and the Office and Clear
	/// methods run in whatever transaction the caller has open.
	/// </summary>
	public class LockEditorsService : ILockEditorsService
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(LockEditorsService));
		private EsdhUserInfo UserInfo { get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo; } }
		private string SessionGuidString { get { return UserInfo.SessionGuid.ToString(); } }

		private delegate void Executer();
		/// <summary>
		/// The database transaction sits inside the Rebus scope, so messages sent during the work
		/// are tied to that scope. Failures are logged with any processes holding locks on the
		/// files named in the exception, then rethrown unchanged.
		/// </summary>
		private void doRequest(Executer executer)
		{
			var dbHandler = new DBHandler();
#pragma warning disable S4023
			using (RebusTransactionManager.StartSync())
			{
				try
				{
					dbHandler.ExecuteInTransaction(() =>
					{
						executer();
					});
				}
				catch (Exception e)
				{
					LockedFilesUtility.LogProcessesWithLockOnFilesFromExceptionFromErrorHandling(e, (string msg, Exception pex) => Logger.Error(msg, pex));
					throw;
				}
			}
#pragma warning restore S4023

		}

		public void DocBeginEditKey(string documentKey)
		{
			doRequest(() => new DocumentEditorsService().DocBeginEditKey(documentKey, SessionGuidString));
		}

		/// <summary>
		/// Ends the edit for the current user only. It ignores the session guid that begin-edit
		/// uses.
		/// </summary>
		public void DocEndEditKeyForCurrentUserWithoutDoRequest(string documentKey)
		{
			new DocumentEditorsService().DocEndEditKeyForCurrentUser(documentKey);
		}

		public void DocEndEditKey(string documentKey)
		{
			doRequest(() => { DocEndEditKeyForCurrentUserWithoutDoRequest(documentKey); });
		}

		/// <summary>
		/// Terminates all editors no matter the kind. If an editor represents an Office-plugin,
		/// this will terminate the session and the plugin will endlessly try to connect causing 
		/// error messages in file office.
		/// </summary>
		/// <param name="documentNodeId"></param>
		public void ClearOfficeEditKeys(long documentNodeId)
		{
			var docKey = NodeBase.DocumentLockKey(documentNodeId);
			ClearEditKeysWithSpecialization(docKey, EditorSpecializationEnum.OfficeEditor);
		}

		/// <summary>
		/// Clear active editors based on document key and editor specialization.
		///
		/// If specialization is OnlyatLOGIN use:
		///
		/// call the method with specialization None and NO documentkey to clear all active logins
		///
		/// call the method with specialization None and a documentkey to clear active logins for that document
		/// 
		/// </summary>
		/// <param name="documentKey"></param>
		/// <param name="specialization"></param>
		public void ClearEditKeysWithSpecialization(string documentKey, EditorSpecializationEnum specialization)
		{
			new DocumentEditorsService().ClearEditKeysWithSpecialization(documentKey, specialization);
		}

		public void DocForceEndEditKeyWithoutDoRequest(string documentKey, int staffId)
		{
			// Force ending passes this session's guid along with the target staff id.
			new DocumentEditorsService().DocForceEndEditKey(documentKey, staffId, this.SessionGuidString);
		}

		public void DocForceEndEditKey(string documentKey, int staffId)
		{
			doRequest(() => { DocForceEndEditKeyWithoutDoRequest(documentKey, staffId); });
		}

		/// <summary>
		/// As we only trust out-of-process sessions, this means we only trust filesystem documents, such as office documents. 
		/// </summary>
		/// <param name="documentNodeId"></param>
		/// <param name="staffId"></param>
		/// <returns></returns>
		public bool OfficeDocumentEditorExists(long documentNodeId, int staffId)
		{
			return new DocumentEditorsService().DocumentEditorExists(documentKey: NodeBase.DocumentLockKey(documentNodeId), staffId: staffId, editorSpecialization: EditorSpecializationEnum.OfficeEditor);
		}

		public List<F2ConcurrentEditorInfo> GetDocumentEditorsKeyWithoutDoRequest(string documentKey)
		{
			return new DocumentEditorsService().GetDocumentEditorsKey(documentKey);
		}

		public ConcurrentEditorInfo[] GetDocumentEditorsKey(string documentKey)
		{
			List<F2ConcurrentEditorInfo> res = null;
			doRequest(() => { res = GetDocumentEditorsKeyWithoutDoRequest(documentKey); });
			// Throws if the inner call failed to assign res, though doRequest normally rethrows
			// first.
			return res.ToArray();
		}

		/// <summary>
		/// Reads outside doRequest. Only subnodes that hold a document are reported.
		/// </summary>
		public GetNonOfficeDocumentEditorsKeyResults GetNonOfficeDocumentsEditorsKeyForDossier(long dossierNodeId)
		{
			var res = new GetNonOfficeDocumentEditorsKeyResults();
			var f2DossierHandler = new F2DossierHandler();
			var dossier = f2DossierHandler.Read(dossierNodeId);
			res.DossierDocumentsAreLocked = dossier.DocumentsLocked;

			List<DossierSubNode> dossierSubNodeList = f2DossierHandler.GetSubNodesForF2Dossier(dossierNodeId);
			var serv = new DocumentEditorsService();
			foreach (var dossierSubNode in dossierSubNodeList)
			{
				if (dossierSubNode.Document != null)
				{
					var displayList = serv.GetNonOfficeDocumentEditorsKey(dossierSubNode.Document.NodeId);
					res.DocumentEditorInfos.Add(new DocumentEditorInfo()
					{
						DocumentNodeId = dossierSubNode.Document.NodeId,
						EditorInfos = displayList
					});
				}
			}
			return res;
		}

		private bool TryDocBeginEditKeyHelper(string documentKey)
		{
			return new DocumentEditorsService().TryDocBeginEditKey(documentKey, this.SessionGuidString);
		}

		/// <summary>
		/// Returns false both when the lock is not granted and when nothing is assigned. Exceptions
		/// still propagate.
		/// </summary>
		public bool TryDocBeginEditKey(string documentKey)
		{
			bool res = false;
			doRequest(() => { res = TryDocBeginEditKeyHelper(documentKey); });
			return res;
		}

		public List<F2ConcurrentEditorInfo> TryOfficeBeginEditFromNodeId(long documentNodeId)
		{
			return new DocumentEditorsService().TryOfficeBeginEditFromNodeId(documentNodeId, SessionGuidString);
		}

		public bool TryDocBeginEditKeyWithoutDoRequest(string documentKey)
		{
			return TryDocBeginEditKeyHelper(documentKey);
		}

	}
}
