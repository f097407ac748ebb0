/*
 * Writes a PartyPictureEventLog entry for a document id through one GenericHandler, which is
 * created in the constructor with this handler as its first argument and reused for every entry.
 */
using PrivaVia.Product.F2.Common.PartyPictures;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.Party.PartyPicture
{
	public class PartyPictureEventLogHandler : EventLogBaseHandler
	{
		private GenericHandler<PartyPictureEventLog> handler;

		public PartyPictureEventLogHandler()
		{
			handler = new GenericHandler<PartyPictureEventLog>(this, null, null);
		}

		public void CreateLogEntry(int docId)
		{
			var pe = new PartyPictureEventLog(docId);
			// Each call inserts a new log row, so calling it twice for the same docId gives two
			// entries.
			handler.Create(pe);
		}
	}
}
