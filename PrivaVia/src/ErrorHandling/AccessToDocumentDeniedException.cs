using System;

namespace PrivaVia.ErrorHandling
{
	/// <summary>
	/// The user is denied access to a document or dossier.
	/// </summary>
	[Serializable]
	public class AccessToDocumentDeniedException : AccessDeniedException
	{
		public AccessToDocumentDeniedException(string msg) : base(msg)
		{
		}

		public AccessToDocumentDeniedException(int staffId, long nodeId)
			: base($"The user with staff id {staffId} has no access to node {nodeId}.", false, false)
		{
		}
	}
}
