/*
 * Records the latest event a staff member raised on a node. AddEntry looks for a row matching the
 * node id and the current user's staff id. If one exists, it overwrites that row's event and time;
 * otherwise it creates a new row. The user passed to the constructor supplies the staff id for
 * every lookup and insert.
 */
using System;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.History
{
    using PrivaVia.Database.Generic;
    using PrivaVia.Product.F2.Common;

    public class HistoryHandler
    {
        private UserInfo UInf { get; set; }

        private GenericHandler<History> handler;

        public HistoryHandler(UserInfo userInfo)
        {
            this.handler = new GenericHandler<History>();
            this.UInf = userInfo;
        }

        public void AddEntry(long nodeId, HistoryEvent hEvent)
        {
            // Only the first matching row is updated; any further matches keep their old event.
            History currentHistory = this.handler.Read("NodeId=@param1 and StaffId=@param2", nodeId, this.UInf.StaffId).FirstOrDefault();
            if (currentHistory != null)
            {
                currentHistory.EventTime = DateTime.Now;
                currentHistory.NodeId = nodeId;
                currentHistory.EventType = hEvent;
                this.handler.Update(currentHistory);
            }
            else
            {
                History newHistory = new History();
                newHistory.NodeId = nodeId;
                newHistory.EventTime = DateTime.Now;
                newHistory.EventType = hEvent;
                newHistory.StaffId = this.UInf.StaffId;
                this.handler.Create(newHistory);
            }
        }
    }
}
