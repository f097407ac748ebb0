using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.OutputManager
{
    /// <summary>
    /// Logged when a delayed remote print dispatch of a dossier is recalled.
    /// </summary>
    [Relation("DossierRecalledEventLog", BaseTypeRelationColumn = "EventLogId")]
    public class DossierRecalledEventLog : EventLogBase
    {
        public long DossierNodeId { get; set; }

        public DossierRecalledEventLog() : base(null, EventLogDTO.EventLogTypes.DossierRecalled, "DossierRecalled")
        {
        }

        public DossierRecalledEventLog(long dossierNodeId) : this()
        {
            DossierNodeId = dossierNodeId;
        }
    }
}
