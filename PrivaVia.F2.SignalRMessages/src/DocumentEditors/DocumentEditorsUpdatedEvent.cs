using System;
using PrivaVia.F2.Messages;


namespace PrivaVia.F2.SignalRMessages.DocumentEditors
{
	/// <summary>
	/// Notification that the document editors have been updated
	/// </summary>
	[Serializable]
	public class DocumentEditorsUpdatedEvent : BaseEvent
	{
		/// <summary>
		/// To avoid clients reacting on events that they themselves have initiated
		/// </summary>
		public string OriginatingClientHash { get; protected set; }

		/// <summary>
		/// The document key for the request
		/// </summary>
		public string DocumentKey { get; set; }

		/// <summary>
		/// The node id of the document
		/// </summary>
		public long? NodeId { get; set; }


		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public DocumentEditorsUpdatedEvent() { }

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public DocumentEditorsUpdatedEvent(string documentKey, long? nodeId, string originatingClientHash, int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId) :
			base(userId, organizationId, urgentSession, sentTime, eventId)
		{
			// NodeId may be null, so a client can be told about an editor change by document key
			// alone.
			DocumentKey = documentKey;
			NodeId = nodeId;
			OriginatingClientHash = originatingClientHash;
		}
	}
}
