/*
 * Reads all event logs of one requisition by its long id, and deletes a single log entry.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog
{
    public interface IRequisitionEventLogInstanceHandler
    {
        List<RequisitionEventLog> ReadAll(long requisitionId);

        void DeleteEventLog(RequisitionEventLog log);
    }
}
