using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Product.F2.Common.PartyPictures
{
	/// <summary>
	/// Event log entry for a picture uploaded to a party.
	/// </summary>
	[Serializable]
	[Relation("PartyPictureEventLog", BaseTypeRelationColumn = "EventLogId")]
	public class PartyPictureEventLog : EventLogBase
	{
		/// <summary>
		/// The DocId of the party whose picture was uploaded.
		/// </summary>
		public int DocId { get; set; }

		public PartyPictureEventLog() { }

		public PartyPictureEventLog(int docId)
			: base(null, EventLogDTO.EventLogTypes.UploadPartyPicture, null)
		{
			DocId = docId;
		}
	}
}
