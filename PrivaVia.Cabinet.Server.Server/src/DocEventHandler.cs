using System;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Timestamps of events per user or unit (DocEvent rows), such as when a mailbox was last
    /// checked. Each occurrence is a new row; Read gives the latest.
    /// </summary>
    public class DocEventHandler
    {
        private readonly GenericHandler<DocEvent> handler;

        public DocEventHandler(DBHandler dbHandler = null)
        {
            handler = new GenericHandler<DocEvent>(null, null, dbHandler);
        }

        public void EventOccurred(int docId, DocEvent.EventTypeType eventType)
        {
            handler.Create(new DocEvent { DocId = docId, EventType = eventType, EventTime = DateTime.Now });
        }

        /// <summary> The latest event of the type for the user or unit, or null. </summary>
        public DocEvent Read(int docId, DocEvent.EventTypeType eventType)
        {
            var events = handler.Read("DocId = @docId and EventType = @eventType", new System.Collections.Generic.Dictionary<string, object>
            {
                ["@docId"] = docId,
                ["@eventType"] = (int)eventType,
            }, 1, "EventTime desc");
            return events.Count == 0 ? null : events[0];
        }
    }
}
