/*
 * Abstract base for event logs that name a party, adding the party id and display title. Its
 * PopulateDTO overload copies those two values and then casts to the base DTO type, so that the
 * base overload is chosen rather than this method calling itself.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog {
    [Relation("RequisitionNodePartyEventLog", BaseTypeRelationColumn = "RequisitionEventLogId")]
    public abstract class RequisitionNodePartyEventLog : RequisitionEventLog {
        public long? NodePartyId { get; set; }
        public string PartyDisplayTitle { get; set; }

        public void PopulateDTO(RequisitionNodePartyLogMessageDTO eventLog) {
            eventLog.NodePartyId = NodePartyId;
            eventLog.PartyDisplayTitle = PartyDisplayTitle;
            PopulateDTO((RequisitionLogMessageBaseDTO)eventLog);
        }
    }
}
